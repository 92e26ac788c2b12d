using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>Never Stop Moving: five jump refreshes from Comet Dive or Ember Grapple within 12 s.</summary>
    [RegisterAchievement("CinderwakeWayfarer", "Skins.Cinderwake.Wayfarer", null, 5u)]
    public class CinderwakeWayfarerAchievement : CinderwakeAchievement
    {
        protected override void Hook(bool on)
        {
            if (on) CinderwakeProgress.onRelentlessChain += OnRelentlessChain;
            else CinderwakeProgress.onRelentlessChain -= OnRelentlessChain;
        }

        private void OnRelentlessChain(CharacterBody body)
        {
            if (IsLocalBody(body)) Grant();
        }
    }
}
