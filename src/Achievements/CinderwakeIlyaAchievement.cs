using RoR2;

namespace Cinderwake.Achievements
{
    /// <summary>For Ilya: beat the game, on any difficulty.</summary>
    [RegisterAchievement("CinderwakeIlya", "Skins.Cinderwake.Ilya", null, 5u)]
    public class CinderwakeIlyaAchievement : CinderwakeRunEndAchievement
    {
        protected override bool Counts(Run run, GameEndingDef ending) => ending.isWin;
    }
}
