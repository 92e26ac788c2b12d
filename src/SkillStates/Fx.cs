using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace Cinderwake.SkillStates
{
    /// <summary>Effects and aim checks the skill states share.</summary>
    public static class Fx
    {
        public static Color Cyan => CinderwakeContent.Cyan;
        public static Color Core => CinderwakeContent.Core;

        /// <summary>
        /// Sparks, embers, a ground ring and a flash at pos, all sized by radius; local only, as
        /// the game's networked explosion goes with the authority's blast. Example: a big impact
        /// of radius 9 throws 45 sparks at up to 18 m/s and a ring 9 m wide; a small one of
        /// radius 2.5 throws 8.
        /// </summary>
        public static void Impact(Vector3 pos, float radius, bool big)
        {
            int sparks = Mathf.RoundToInt(radius * (big ? 5f : 3f));
            Vector3 up = pos + Vector3.up * 0.3f;
            CinderwakeVFX.Burst(up, sparks, radius * 2f, 0.18f, 0.35f, Core, true, 0f, 0.2f, Vector3.up, 80f);
            CinderwakeVFX.Burst(up, sparks / 2, radius * 0.5f, 0.4f, 0.8f, Cyan, false, -0.3f, radius * 0.15f);
            CinderwakeVFX.Ring(pos + Vector3.up * 0.05f, radius, big ? 0.45f : 0.3f, Cyan, big ? 0.5f : 0.25f);
            CinderwakeVFX.Flash(pos + Vector3.up, radius * 2f, big ? 6f : 3f, big ? 0.4f : 0.25f, Cyan);
        }

        /// <summary>Hit-stop on the body's model, through its anim driver; nothing without one.</summary>
        public static void HitPause(CharacterBody body, float duration)
        {
            Transform model = body != null && body.modelLocator != null ? body.modelLocator.modelTransform : null;
            CinderwakeAnimDriver driver = model != null ? model.GetComponentInChildren<CinderwakeAnimDriver>() : null;
            if (driver != null) driver.HitPause(duration);
        }

        /// <summary>Where the aim lands: the first world or hurtbox hit within range, else the point at range.</summary>
        public static Vector3 AimPoint(Ray aim, float range, out bool hit)
        {
            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            hit = Physics.Raycast(aim, out RaycastHit h, range, mask, QueryTriggerInteraction.Ignore);
            return hit ? h.point : aim.GetPoint(range);
        }

        /// <summary>
        /// Whether a sweep of the given radius along the aim touches an enemy hurtbox before a
        /// wall or the end of the range. Spheres are tested every radius metres, so they overlap:
        /// range 11 and radius 1.1 test about 11 spheres from the origin out.
        /// </summary>
        public static bool AimHitsEnemy(CharacterBody body, Ray aim, float range, float radius)
        {
            if (body == null || body.teamComponent == null) return false;
            if (Physics.Raycast(aim, out RaycastHit wall, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                range = wall.distance;
            float step = Mathf.Max(0.25f, radius);
            for (float d = 0f; d <= range; d += step)
                if (EnemiesNear(aim.GetPoint(d), radius, body.teamComponent.teamIndex).Count > 0) return true;
            return false;
        }

        /// <summary>The living bodies of other teams with a hurtbox touching the sphere, each once.</summary>
        public static List<HealthComponent> EnemiesNear(Vector3 pos, float radius, TeamIndex team)
        {
            var found = new List<HealthComponent>();
            foreach (Collider c in Physics.OverlapSphere(pos, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox box = c.GetComponent<HurtBox>();
                HealthComponent hc = box != null ? box.healthComponent : null;
                if (hc == null || !hc.alive || hc.body == null || found.Contains(hc)) continue;
                if (hc.body.teamComponent == null || hc.body.teamComponent.teamIndex == team) continue;
                found.Add(hc);
            }
            return found;
        }
    }
}
