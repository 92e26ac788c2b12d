using System;
using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>
    /// Moments that CinderwakeHeat notices and the achievements listen for. Raised on every
    /// machine that runs the body; each achievement checks that the body is the local user's.
    /// </summary>
    public static class CinderwakeProgress
    {
        /// <summary>Heat held at max for 60 s straight without Stolen Heart.</summary>
        public static event Action<CharacterBody> onMaxHeatHeld;
        /// <summary>Five jump refreshes from Comet Dive or Ember Grapple within 12 s.</summary>
        public static event Action<CharacterBody> onRelentlessChain;

        public static void RaiseMaxHeatHeld(CharacterBody body) => onMaxHeatHeld?.Invoke(body);
        public static void RaiseRelentlessChain(CharacterBody body) => onRelentlessChain?.Invoke(body);
    }
}
