namespace Cinderwake.SkillStates
{
    /// <summary>
    /// The balance values the skill states read when they fire. CinderwakePlugin.ApplyTuning
    /// copies them from the config at start and on every change, so a new value applies to the
    /// next hit. The defaults here are the config defaults. Damage values are coefficients of
    /// the damage stat: 1.9 at 12 damage is a 22.8 hit.
    /// </summary>
    public static class Tuning
    {
        public static float FlickerDamage = 1.9f;
        public static float FlickerFinisherDamage = 2.4f;
        public static float WispDamage = 1.25f;
        public static float CometDamage = 5f;
        public static float GrappleDamage = 4f;
        public static float WakeDamage = 3f;
        public static float AnchorDamage = 4f;
        public static float NovaContactDamage = 3f;
        public static float NovaMinExplosion = 6f;
        public static float NovaMaxExplosion = 15f;
        /// <summary>Seconds.</summary>
        public static float WildfireDuration = 8f;

        /// <summary>Fraction of max health that Shrine Lantern heals on the return.</summary>
        public const float LanternMend = 0.1f;
        /// <summary>Seconds that Supernova Run lasts.</summary>
        public const float NovaDuration = 4f;
    }
}
