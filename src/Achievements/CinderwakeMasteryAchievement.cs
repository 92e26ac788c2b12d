using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>
    /// Mastery: beat the game or obliterate on Monsoon or harder. Monsoon scales 3, so it
    /// counts, and Rainstorm's 2 does not.
    /// </summary>
    [RegisterAchievement("CinderwakeMastery", "Skins.Cinderwake.Mastery", null, 5u)]
    public class CinderwakeMasteryAchievement : CinderwakeRunEndAchievement
    {
        protected override bool Counts(Run run, GameEndingDef ending) => BeatenOrObliterated(ending) && Scaling(run) >= 3f;
    }
}
