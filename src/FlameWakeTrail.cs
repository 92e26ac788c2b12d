/*
 * Turns a list of sampled positions into a temporary line of fire on the ground. Spawn drops each
 * point onto world geometry and fills gaps so neighbouring points are at most half a metre apart.
 * It then builds a GameObject carrying this component, with two flat line renderers, flame and
 * ember emitters, and up to three lights. If any point has no ground below it, the raw points also
 * get a fading streak in the air. Each physics step the instance fades its lines and lights over
 * the last 1.2 s and stops particle emission in the final second. On the server it fires ignite
 * blasts along the path every 0.5 s until it destroys itself after four seconds.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Cinderwake
{
    /// <summary>A line of fire burning on the ground behind the survivor during Wildfire.
    /// On the server it deals damage along its path every 0.5 s until it burns out.</summary>
    public class FlameWakeTrail : MonoBehaviour
    {
        public GameObject owner;
        public TeamIndex team;
        public float damage;
        public bool doDamage;
        /// <summary>
        /// Set by Spawn to the interpolated ground path, which the damage ticks read directly.
        /// </summary>
        public System.Collections.Generic.List<Vector3> points;
        private const float Lifetime = 4f;
        private float age, tick;
        private LineRenderer line, core;
        private readonly System.Collections.Generic.List<Light> lights = new System.Collections.Generic.List<Light>();

        /// <summary>Projects the points onto the ground, fills the gaps every half metre and builds the
        /// burning wake; if any point has no ground below it, a short streak is drawn in the air as well.</summary>
        public static void Spawn(GameObject owner, TeamIndex team, float damage, System.Collections.Generic.List<Vector3> pts)
        {
            // Fewer than two points cannot form a line, so nothing is built.
            if (pts == null || pts.Count < 2) return;

            var ground = new System.Collections.Generic.List<Vector3>();
            foreach (var p in pts)
            {
                // Each ray starts 0.6 above the point and reaches 2.4 down, so it finds ground up
                // to 1.8 below. Hits are lifted 0.06 along the surface normal so the ribbon sits
                // just above the surface.
                if (Physics.Raycast(p + Vector3.up * 0.6f, Vector3.down, out var hit, 2.4f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    ground.Add(hit.point + hit.normal * 0.06f);
            }
            // When any point misses, the whole raw list, grounded points included, is drawn as the
            // air streak.
            if (ground.Count < pts.Count) AirStreak(pts);   // airborne stretches get a streak in the sky

            // Points are dropped, not replaced, when the ray misses, so the wake may connect
            // grounded points across an airborne stretch.
            if (ground.Count < 2) return;

            // Bridge glide gaps so the wake reads as a continuous line
            var path = new System.Collections.Generic.List<Vector3> { ground[0] };
            for (int i = 1; i < ground.Count; i++)
            {
                Vector3 a = path[path.Count - 1], b = ground[i];
                float d = Vector3.Distance(a, b);
                // Example: a 1.3 m gap gives ceil(2.6) = 3 steps, adding points about 0.43 m
                // apart. Coincident points still add one duplicate because steps is at least 1.
                int steps = Mathf.Max(1, Mathf.CeilToInt(d / 0.5f));
                for (int s = 1; s <= steps; s++) path.Add(Vector3.Lerp(a, b, s / (float)steps));
            }

            var go = new GameObject("CinderwakeFlameWake");
            var wake = go.AddComponent<FlameWakeTrail>();
            wake.owner = owner;
            wake.team = team;
            wake.damage = damage;
            // Fixed at spawn, so a wake made without an active server only draws visuals.
            wake.doDamage = NetworkServer.active;
            wake.points = path;

            // Thick fire-blue ribbon + a cyan core, both hugging the floor
            wake.line = MakeGroundLine(go.transform, path, 1.5f, new Color(CinderwakeContent.Cyan.r, CinderwakeContent.Cyan.g, CinderwakeContent.Cyan.b, 0.55f));
            wake.core = MakeGroundLine(go.transform, path, 0.35f, new Color(CinderwakeContent.Core.r, CinderwakeContent.Core.g, CinderwakeContent.Core.b, 0.9f));

            // Flames rising along the path; embers rising every few points
            int flames = Mathf.Min(24, path.Count);
            // Up to 24 flames are spread evenly by index from the first to the last point. For a
            // 47-point path the index is f × 46 / 23, which is every second point.
            for (int f = 0; f < flames; f++)
                CinderwakeVFX.Flames(go.transform, path[Mathf.RoundToInt(f * (path.Count - 1) / (float)Mathf.Max(1, flames - 1))], 16f, 0.75f, 0.55f, 1.1f, 0.30f);
            // Ember emitters sit on every sixth point, starting with the first, raised 0.2 m.
            for (int f = 0; f < path.Count; f += 6)
            {
                var ee = new GameObject("CW_TrailEmbers");
                ee.transform.SetParent(go.transform, false);
                ee.transform.position = path[f] + Vector3.up * 0.2f;
                CinderwakeVFX.Embers(ee.transform, 5f, 0.12f, 1f, CinderwakeContent.Cyan, 0f, 0.4f, 2.5f);
            }

            // One light per ten points, clamped to 1..3. For a 25-point path, 2 lights sit at
            // indices round(0.5 × 24 / 2) = 6 and round(1.5 × 24 / 2) = 18.
            int nLights = Mathf.Clamp(path.Count / 10, 1, 3);
            for (int i = 0; i < nLights; i++)
            {
                var lp = new GameObject("Glow");
                lp.transform.SetParent(go.transform, false);
                lp.transform.position = path[Mathf.RoundToInt((i + 0.5f) * (path.Count - 1) / nLights)] + Vector3.up * 0.6f;
                var light = lp.AddComponent<Light>();
                light.color = CinderwakeContent.Cyan;
                light.range = 6f;
                light.intensity = 2.5f;
                wake.lights.Add(light);
            }
        }

        private static LineRenderer MakeGroundLine(Transform parent, System.Collections.Generic.List<Vector3> path, float width, Color color)
        {
            var go = new GameObject("CW_Scorch");
            go.transform.SetParent(parent, false);
            go.transform.rotation = Quaternion.LookRotation(Vector3.up);  // faces up so the ribbon lies flat on the ground
            var lr = go.AddComponent<LineRenderer>();
            // TransformZ alignment makes the ribbon face the object's z axis, which the rotation
            // above points upward.
            lr.alignment = LineAlignment.TransformZ;
            lr.material = CinderwakeContent.GlowMaterial;
            lr.textureMode = LineTextureMode.Stretch;
            lr.positionCount = path.Count;
            lr.SetPositions(path.ToArray());
            lr.widthMultiplier = width;
            // Ends taper to 0.2 and 0.15 of full width; the full width holds from 8% to 90% of the
            // length.
            lr.widthCurve = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(0.08f, 1f), new Keyframe(0.9f, 1f), new Keyframe(1f, 0.15f));
            lr.numCapVertices = 6;
            lr.numCornerVertices = 4;
            lr.startColor = lr.endColor = color;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        private static void AirStreak(System.Collections.Generic.List<Vector3> pts)
        {
            var go = new GameObject("CW_AirStreak");
            var lr = go.AddComponent<LineRenderer>();
            lr.material = CinderwakeContent.GlowMaterial;
            lr.positionCount = pts.Count;
            // Written in reverse, so the last element of pts comes first and gets the thin 0.1 end
            // of the width curve. Each point is raised 0.9 m.
            for (int i = 0; i < pts.Count; i++) lr.SetPosition(i, pts[pts.Count - 1 - i] + Vector3.up * 0.9f);
            lr.numCapVertices = 6;
            lr.numCornerVertices = 4;
            lr.widthCurve = new AnimationCurve(new Keyframe(0f, 0.1f), new Keyframe(0.7f, 1f), new Keyframe(1f, 0.6f));
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var f = go.AddComponent<CW_LineFade>();
            f.lr = lr; f.duration = 0.7f; f.width = 0.9f; f.color = CinderwakeContent.Cyan;
            foreach (var p in pts) CinderwakeVFX.Burst(p + Vector3.up * 0.9f, 3, 1.5f, 0.2f, 0.6f, CinderwakeContent.Cyan, false, -0.2f, 0.3f);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            age += dt;
            // Fade stays 1 until 1.2 s before the end; at age 3.4 it is 0.6 / 1.2 = 0.5.
            float fade = Mathf.Clamp01((Lifetime - age) / 1.2f);
            if (line != null)
            {
                var c = line.startColor; c.a = 0.55f * fade;
                line.startColor = line.endColor = c;
            }
            if (core != null)
            {
                // Core alpha flickers between 80% and 100% of its faded value.
                var c = core.startColor; c.a = 0.9f * fade * (0.8f + 0.2f * Mathf.Sin(age * 18f));
                core.startColor = core.endColor = c;
            }
            // Emission stops in the final second, so already-spawned particles can finish before
            // the object is destroyed.
            if (age > Lifetime - 1f)
                foreach (var ps in GetComponentsInChildren<ParticleSystem>())
                { var e = ps.emission; e.enabled = false; }
            foreach (var l in lights) if (l != null) l.intensity = 2.5f * fade * (0.85f + 0.15f * Mathf.Sin(age * 13f));

            // Server-side damage: every 0.5 s a blast fires at every other point along the path
            if (doDamage)
            {
                tick -= dt;
                if (tick <= 0f)
                {
                    tick = 0.5f;
                    // Each point used fires a separate blast. Points are at most 0.5 m apart and
                    // the radius is 2.2, so a target may fall inside several blasts in one tick.
                    // Base damage is 0.4 of the stored damage.
                    for (int i = 0; i < points.Count; i += 2)
                    {
                        new BlastAttack
                        {
                            attacker = owner, inflictor = gameObject, teamIndex = team,
                            baseDamage = damage * 0.4f, baseForce = 0f, position = points[i], radius = 2.2f,
                            falloffModel = BlastAttack.FalloffModel.None, crit = false, procCoefficient = 0.2f,
                            damageType = DamageType.IgniteOnHit, attackerFiltering = AttackerFiltering.NeverHitSelf
                        }.Fire();
                    }
                }
            }

            // Destroying the root also removes the child lines, emitters and lights.
            if (age >= Lifetime) Destroy(gameObject);
        }
    }
}
