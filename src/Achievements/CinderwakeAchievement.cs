using RoR2;
using RoR2.Achievements;

namespace Cinderwake.Achievements
{
    /// <summary>
    /// What the five achievements share: they count only while the local user plays
    /// Cinderwake, so each hooks its event when the body requirement is met and unhooks it
    /// when the requirement breaks or the achievement is uninstalled.
    /// </summary>
    public abstract class CinderwakeAchievement : BaseAchievement
    {
        private bool hooked;

        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex("CinderwakeBody");

        protected abstract void Hook(bool on);

        protected override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            SetHooked(true);
        }

        protected override void OnBodyRequirementBroken()
        {
            SetHooked(false);
            base.OnBodyRequirementBroken();
        }

        public override void OnUninstall()
        {
            SetHooked(false);
            base.OnUninstall();
        }

        private void SetHooked(bool on)
        {
            // The flag keeps a handler from being added twice, or removed when it never was.
            if (hooked == on) return;
            hooked = on;
            Hook(on);
        }

        protected bool IsLocalBody(CharacterBody body) => body != null && localUser != null && body == localUser.cachedBody;
    }

    /// <summary>The achievements earned at the end of a run, when Counts accepts how it ended.</summary>
    public abstract class CinderwakeRunEndAchievement : CinderwakeAchievement
    {
        protected abstract bool Counts(Run run, GameEndingDef ending);

        protected override void Hook(bool on)
        {
            if (on) Run.onClientGameOverGlobal += OnGameOver;
            else Run.onClientGameOverGlobal -= OnGameOver;
        }

        private void OnGameOver(Run run, RunReport report)
        {
            if (run != null && report != null && report.gameEnding != null && Counts(run, report.gameEnding))
                Grant();
        }

        /// <summary>A win, or leaving through the obliteration ending (which is not a win).</summary>
        protected static bool BeatenOrObliterated(GameEndingDef ending) =>
            ending.isWin || ending == RoR2Content.GameEndings.ObliterationEnding;

        /// <summary>The run's difficulty scaling: Drizzle 1, Rainstorm 2, Monsoon 3.</summary>
        protected static float Scaling(Run run)
        {
            DifficultyDef def = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            return def != null ? def.scalingValue : 0f;
        }
    }
}
