using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>
    /// Grand Mastery: beat the game or obliterate on Typhoon or any Eclipse level. Eclipse
    /// scales like Monsoon, so it is told apart by its index (Eclipse1..Eclipse8 only: modded
    /// difficulties get the indices after Eclipse8, easy ones too); Typhoon scales above 3.5.
    /// </summary>
    [RegisterAchievement("CinderwakeGrandMastery", "Skins.Cinderwake.GrandMastery", null, 5u)]
    public class CinderwakeGrandMasteryAchievement : CinderwakeRunEndAchievement
    {
        protected override bool Counts(Run run, GameEndingDef ending) =>
            BeatenOrObliterated(ending) && (Scaling(run) >= 3.5f || (run.selectedDifficulty >= DifficultyIndex.Eclipse1 && run.selectedDifficulty <= DifficultyIndex.Eclipse8));
    }
}
