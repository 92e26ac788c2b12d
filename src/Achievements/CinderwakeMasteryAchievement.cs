using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>Mastery: beat the game or obliterate on Monsoon or harder (scaling 3 and up, so Rainstorm's 2 does not count).</summary>
    [RegisterAchievement("CinderwakeMastery", "Skins.Cinderwake.Mastery", null, 5u)]
    public class CinderwakeMasteryAchievement : CinderwakeRunEndAchievement
    {
        protected override bool Counts(Run run, GameEndingDef ending) => BeatenOrObliterated(ending) && Scaling(run) >= 3f;
    }
}
