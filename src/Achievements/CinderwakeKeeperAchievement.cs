using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>Keeper of the Flame: Heat held at max for 60 s without Stolen Heart.</summary>
    [RegisterAchievement("CinderwakeKeeper", "Skins.Cinderwake.Keeper", null, 5u)]
    public class CinderwakeKeeperAchievement : CinderwakeAchievement
    {
        protected override void Hook(bool on)
        {
            if (on) CinderwakeProgress.onMaxHeatHeld += OnMaxHeatHeld;
            else CinderwakeProgress.onMaxHeatHeld -= OnMaxHeatHeld;
        }

        private void OnMaxHeatHeld(CharacterBody body)
        {
            if (IsLocalBody(body)) Grant();
        }
    }
}
