/*
 * Renders a star effect attached to a character body and hides the body's model while the star is
 * alive. Create parents the star to the body and runs Build, which spawns every sprite, ray,
 * particle system, light and trail at zero size. LateUpdate then grows, animates and faces them
 * toward the camera each frame. Collapse sets a timestamp that LateUpdate uses to shrink and
 * brighten the star and then destroy it. OnDestroy restores the model's visibility and releases
 * whatever the star still owns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using RoR2;

namespace Cinderwake
{
    /// <summary>
    /// Cinderwake's ultimate: a collapsing star that sits on the body, hiding its
    /// model while it burns. On collapse it flares brighter, shrinks to nothing
    /// and is destroyed.
    ///
    /// Built from layered camera-facing sprites (coronas, glow, hot core, a
    /// streak), flat rays, flame and cinder particles, an orbiting particle
    /// ring, a coloured point light and a birth flash. A trail follows the star
    /// as a glowing ribbon.
    /// </summary>
    public class CinderwakeStar : MonoBehaviour
    {
        /// <summary>
        /// Base scale applied to every visual; Create overwrites it, and LateUpdate multiplies it
        /// by the grow and collapse factors.
        /// </summary>
        public float size = 1f;

        /// <summary>
        /// May stay null when the body has no model. SetHidden then does nothing, so the model is
        /// never hidden.
        /// </summary>
        RoR2.CharacterModel model;
        /// <summary>
        /// Only the model trails this star switched off, so restoring them leaves trails that were
        /// already off unchanged.
        /// </summary>
        readonly List<TrailRenderer> hiddenTrails = new List<TrailRenderer>();

        /// <summary>
        /// A camera-facing quad. spin is in degrees per second and angle is the accumulated roll
        /// LateUpdate applies on top of the facing rotation.
        /// </summary>
        class Billboard
        {
            public Transform t;
            public Material m;
            public float spin;
            public float angle;
            public void SetColor(Color c)
            {
                // Shaders using _TintColor get half the colour, while _Color takes it unscaled. A
                // material with both properties receives both values.
                if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", c * 0.5f);
                if (m.HasProperty("_Color")) m.SetColor("_Color", c);
            }
        }

        Billboard core;
        Billboard glow;
        Billboard coronaA;
        Billboard coronaB;
        Billboard streak;
        ParticleSystem flares;
        ParticleSystem sparks;
        ParticleSystem orbit;
        Light lt;
        TrailRenderer tail;

        readonly List<Billboard> all = new List<Billboard>();
        readonly List<LineRenderer> rays = new List<LineRenderer>();
        readonly List<float> rayPhase = new List<float>();

        /// <summary>
        /// The star is parented to the body so it follows it, but is placed at corePosition in
        /// world space rather than at the body's pivot.
        /// </summary>
        public static CinderwakeStar Create(CharacterBody body, float size)
        {
            GameObject go = new GameObject("CinderwakeStar");
            go.transform.SetParent(body.transform, false);
            go.transform.position = body.corePosition;
            CinderwakeStar s = go.AddComponent<CinderwakeStar>();
            s.size = size;
            if (body.modelLocator != null && body.modelLocator.modelTransform != null)
                s.model = body.modelLocator.modelTransform.GetComponent<RoR2.CharacterModel>();
            // Build must run after size is set, because particle emitters and the trail read size
            // once at creation.
            s.Build();
            return s;
        }

        Billboard Sprite(string name, Texture2D tex, Color c, float spin)
        {
            // Each quad gets its own material copy so per-frame SetColor calls do not tint other
            // sprites sharing the texture. OnDestroy frees these copies.
            GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.name = name;
            Destroy(quad.GetComponent<Collider>());
            quad.transform.SetParent(transform, false);
            Renderer r = quad.GetComponent<Renderer>();
            Billboard b = new Billboard
            {
                t = quad.transform,
                m = new Material(CinderwakeVFX.SpriteMaterial(tex)),
                spin = spin,
                angle = Random.value * 360f
            };
            r.sharedMaterial = b.m;
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            b.SetColor(c);
            // Zero scale keeps the sprite invisible until the first LateUpdate sizes it.
            quad.transform.localScale = Vector3.zero;
            all.Add(b);
            return b;
        }

        void Build()
        {
            Color cyan = CinderwakeContent.Cyan;
            Color blue = CinderwakeContent.Blue;
            Color hot = CinderwakeContent.Core;

            // Body: corona haze, glow, hot core, streak cross.
            coronaB = Sprite("CoronaOuter", CinderwakeVFX.CoronaTexture, new Color(blue.r, blue.g, blue.b, 0.55f), -14f);
            coronaA = Sprite("CoronaInner", CinderwakeVFX.CoronaTexture, new Color(cyan.r, cyan.g, cyan.b, 0.8f), 22f);
            glow = Sprite("Glow", CinderwakeVFX.GlowTexture, new Color(cyan.r, cyan.g, cyan.b, 0.9f), 0f);
            core = Sprite("Core", CinderwakeVFX.GlowTexture, Color.white, 0f);
            streak = Sprite("Streak", CinderwakeVFX.StreakTexture, new Color(hot.r, hot.g, hot.b, 0.7f), 0f);

            // Thin flat cross arms that flare outward and fade.
            const int rayCount = 8;
            for (int i = 0; i < rayCount; i++)
            {
                GameObject lg = new GameObject("Ray" + i);
                lg.transform.SetParent(transform, false);
                LineRenderer lr = lg.AddComponent<LineRenderer>();
                lr.material = CinderwakeContent.GlowMaterial;
                lr.useWorldSpace = false;
                lr.positionCount = 2;
                lr.numCapVertices = 4;
                // Tapers each ray from full width at the core to zero at its tip.
                lr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
                lr.shadowCastingMode = ShadowCastingMode.Off;
                rays.Add(lr);
                // A random phase in [0, 10) desynchronises each ray's angle and Perlin length so
                // the rays do not pulse in step.
                rayPhase.Add(Random.value * 10f);
            }

            // Flames streaming off a spherical shell around the star.
            flares = CinderwakeVFX.Flames(transform, transform.position,
                70f * size, 0.9f * size, 0.45f, 1.6f * size, 0.6f * size);
            var fshape = flares.shape;
            fshape.shapeType = ParticleSystemShapeType.Sphere;
            fshape.radius = 0.55f * size;
            fshape.rotation = Vector3.zero; // sphere shell tracks the body like a corona
            // particles stay put around the sun (corona) while the source drifts
            var fmain = flares.main;
            fmain.simulationSpace = ParticleSystemSimulationSpace.Local;
            fmain.startSpeed = new ParticleSystem.MinMaxCurve(1.2f, 3.2f);
            var fpr = flares.GetComponent<ParticleSystemRenderer>();
            fpr.renderMode = ParticleSystemRenderMode.Stretch;
            fpr.velocityScale = 0.12f;
            fpr.lengthScale = 1.2f;

            // The cinders: fast stretched streaks flying out of the core.
            sparks = CinderwakeVFX.Embers(transform, 70f * size, 0.12f, 0.45f,
                CinderwakeContent.Core, 0f, 0.8f * size, 0f);
            var spmain = sparks.main;
            spmain.startSpeed = new ParticleSystem.MinMaxCurve(7f, 16f);
            var slr = sparks.GetComponent<ParticleSystemRenderer>();
            slr.renderMode = ParticleSystemRenderMode.Stretch;
            slr.velocityScale = 0.06f;
            slr.lengthScale = 2.5f;

            // Orbiting particle ring defining the star's shell.
            orbit = CinderwakeVFX.Embers(transform, 25f, 0.16f, 1.1f, cyan, 0f, 1.6f * size, 0f);
            var m = orbit.main;
            m.simulationSpace = ParticleSystemSimulationSpace.Local;
            m.startSpeed = 0f;
            var vel = orbit.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.Local;
            vel.orbitalY = new ParticleSystem.MinMaxCurve(2.5f, 4f);
            vel.orbitalX = new ParticleSystem.MinMaxCurve(-0.6f, 0.6f);

            // Light, sized and brightened every frame in LateUpdate.
            GameObject lgo = new GameObject("StarLight");
            lgo.transform.SetParent(transform, false);
            lt = lgo.AddComponent<Light>();
            lt.type = LightType.Point;
            lt.color = Color.Lerp(cyan, hot, 0.3f);
            // Range and intensity start at zero so the light shows nothing before LateUpdate
            // scales it.
            lt.range = 0f;
            lt.intensity = 0f;

            // The ribbon trail.
            tail = CinderwakeContent.AddTrail(transform, 2.2f * size, 0.5f);

            // Collapse flash at birth.
            CinderwakeVFX.Flash(transform.position, 16f * size, 9f, 0.45f, hot);
            CinderwakeVFX.Burst(transform.position, 50, 14f, 0.3f, 0.55f,
                hot, true, 0f, 0.4f, null, 180f);
            CinderwakeVFX.Ring(transform.position - Vector3.up * 0.15f,
                6f * size, 0.45f, cyan, 0.5f);
        }

        /// <summary>
        /// The hidden flag keeps invisibilityCount balanced, so repeated calls with the same value
        /// add or remove only one count. With no model the flag is never set.
        /// </summary>
        void SetHidden(bool on)
        {
            if (hidden == on) return;
            if (model == null) return;
            hidden = on;
            model.invisibilityCount += on ? 1 : -1;
            if (on)
            {
                hiddenTrails.Clear();
                // Only trails that are currently emitting are switched off and remembered.
                foreach (var r in model.GetComponentsInChildren<TrailRenderer>())
                    if (r.emitting) { r.emitting = false; hiddenTrails.Add(r); }
            }
            else
            {
                foreach (var r in hiddenTrails)
                    if (r != null) r.emitting = true;
                hiddenTrails.Clear();
            }
        }

        float age;
        float ringTimer;
        bool hidden;
        /// <summary>
        /// A negative value means the star is not collapsing. Otherwise it holds the age at which
        /// Collapse was called.
        /// </summary>
        float collapseAt = -1f;

        const float GrowTime = 0.25f;
        const float CollapseTime = 0.18f;

        /// <summary>Begin the burnout: flash brighter, flare up, then shrink to a point.</summary>
        public void Collapse()
        {
            // A second call does nothing, so the collapse timeline cannot restart.
            if (collapseAt >= 0f) return;
            collapseAt = age;
            if (tail != null)
            {
                tail.emitting = false;
                // The trail is detached so its ribbon can fade out in place after the star is
                // destroyed. Its GameObject is destroyed once its full lifetime has passed.
                tail.transform.SetParent(null, true);
                Destroy(tail.gameObject, tail.time + 0.1f);
                tail = null;
            }
            CinderwakeVFX.StopAndDestroy(flares, 1f);
            // Nulling each handed-off system stops OnDestroy from destroying it before
            // StopAndDestroy has let its particles finish.
            flares = null;
            CinderwakeVFX.StopAndDestroy(sparks, 1f);
            sparks = null;
            CinderwakeVFX.StopAndDestroy(orbit, 1.2f);
            orbit = null;
            // Unhides the model at the start of the collapse. The hide step in LateUpdate checks
            // collapseAt, so it never hides the model again.
            SetHidden(false);
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            age += dt;
            float grow = Mathf.Clamp01(age / GrowTime);
            // An ease-out-back curve with an overshoot. At progress 0 it gives 0, at 0.5 it gives
            // about 1.088, slightly larger than full size, and it settles at exactly 1 from
            // GrowTime onward.
            grow = 1f + 2.70158f * Mathf.Pow(grow - 1f, 3f) + 1.70158f * Mathf.Pow(grow - 1f, 2f);
            // The short delay lets the star appear before the model disappears.
            if (age > 0.06f && collapseAt < 0f) SetHidden(true);

            float s = size * grow;
            float boost = 1f;
            if (collapseAt >= 0f)
            {
                // t runs from 0 to 1 over CollapseTime. At t = 0.5 the size factor is 1 - 0.25 =
                // 0.75 and boost is 2. At t = 1 the size reaches zero and the object is destroyed
                // before anything else is drawn.
                float t = Mathf.Clamp01((age - collapseAt) / CollapseTime);
                s *= 1f - t * t;
                boost = 1f + 2f * t;
                if (t >= 1f)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            // Flame lick in the scale.
            float lick = 1f + 0.06f * Mathf.Sin(age * 21f) + 0.035f * Mathf.Sin(age * 33f + 1.3f);

            Camera cam = Camera.main;
            // Orients the quads to face the camera, using the camera's up so their roll is
            // measured in screen space. Without a main camera they fall back to identity.
            Quaternion face = cam != null
                ? Quaternion.LookRotation(transform.position - cam.transform.position, cam.transform.up)
                : Quaternion.identity;
            foreach (var b in all)
            {
                b.angle += b.spin * dt;
                b.t.rotation = face * Quaternion.Euler(0f, 0f, b.angle);
            }

            // The two coronas spin in opposite directions and breathe at
            // different rates; the streak stays flat to the camera.
            coronaB.t.localScale = Vector3.one * 5.4f * s * (1f + 0.07f * Mathf.Sin(age * 7f + 2f));
            coronaA.t.localScale = Vector3.one * 3.7f * s * (1f + 0.09f * Mathf.Sin(age * 11f + 1f));
            glow.t.localScale = Vector3.one * 3f * s * lick;
            core.t.localScale = Vector3.one * 1.5f * s * lick;
            streak.t.localScale = new Vector3(8.5f * s * (0.9f + 0.1f * Mathf.Sin(age * 5f)), 1.2f * s, 1f);
            // This overrides the roll applied in the loop, so the streak stays aligned with the
            // camera's horizontal.
            streak.t.rotation = face;

            float flicker = 0.85f + 0.15f * Mathf.PerlinNoise(age * 8f, 0.3f);
            // flicker is roughly 0.85 to 1 and boost is 1 to 3, so core alpha saturates at 1 for
            // most of the collapse.
            core.SetColor(new Color(1f, 1f, 1f, Mathf.Clamp01(flicker * boost)));
            // Glow RGB is scaled by boost and may exceed 1 during collapse, while its alpha
            // follows only flicker.
            glow.SetColor(new Color(CinderwakeContent.Cyan.r * boost, CinderwakeContent.Cyan.g * boost,
                CinderwakeContent.Cyan.b * boost, 0.9f * flicker));

            // Cross arms on a shell plane roughly facing the camera, fading
            // towards the ends.
            Vector3 toCam = cam != null ? (cam.transform.position - transform.position).normalized : Vector3.forward;
            // u and v span a plane perpendicular to the camera direction. When the camera looks
            // nearly straight up or down, the cross product with world up is near zero, so u falls
            // back to world right.
            Vector3 u = Vector3.Cross(toCam, Vector3.up).normalized;
            if (u.sqrMagnitude < 0.01f) u = Vector3.right;
            Vector3 v = Vector3.Cross(toCam, u).normalized;
            for (int i = 0; i < rays.Count; i++)
            {
                // Rays start 45 degrees apart. Even rays turn at 0.6 rad/s and odd rays at -0.42
                // rad/s, plus their random phase.
                float ang = age * 0.6f * (i % 2 == 0 ? 1f : -0.7f) + i * Mathf.PI * 2f / rays.Count + rayPhase[i];
                // Ray length varies roughly between 2.2 and 3.5 times the current scale.
                float r = s * (2.2f + 1.3f * Mathf.PerlinNoise(age * 3f, rayPhase[i]));
                Vector3 dir = (u * Mathf.Cos(ang) + v * Mathf.Sin(ang));
                // The direction is converted to local space because the LineRenderers use local
                // positions.
                Vector3 local = transform.InverseTransformDirection(dir);
                // Rays start at 0.4 times the scale, so their inner ends sit inside the core
                // rather than at the centre.
                rays[i].SetPosition(0, local * 0.4f * s);
                rays[i].SetPosition(1, local * r);
                rays[i].widthMultiplier = (i % 2 == 0 ? 0.32f : 0.18f) * s;
                Color rc = Color.Lerp(CinderwakeContent.Core, CinderwakeContent.Cyan, 0.5f);
                rc.a = 0.55f;
                rays[i].startColor = rc;
                rc.a = 0f;
                rays[i].endColor = rc;
            }

            if (lt != null)
            {
                lt.range = 20f * s;
                // Intensity peaks at about 7.5 × 1.095 × 3 near the end of the collapse, then
                // drops to nothing when the object is destroyed.
                lt.intensity = 7.5f * grow * lick * boost;
            }

            // Periodic rings while the star is still alive.
            if (collapseAt < 0f)
            {
                // ringTimer starts at zero, so the first ring spawns on the first frame and one
                // follows every 0.55 seconds until collapse.
                ringTimer -= dt;
                if (ringTimer <= 0f)
                {
                    ringTimer = 0.55f;
                    CinderwakeVFX.Ring(transform.position - Vector3.up * 0.2f,
                        3.2f * size, 0.5f, CinderwakeContent.Cyan, 0.22f);
                }
            }
        }

        /// <summary>Hide-count safety net in case the star dies outside Collapse().</summary>
        void OnDestroy()
        {
            // Covers destruction without Collapse, for example when the parent body is destroyed,
            // so the model's invisibility count is still released.
            SetHidden(false);
            if (tail != null) Destroy(tail.gameObject);
            if (flares != null) Destroy(flares.gameObject);
            if (sparks != null) Destroy(sparks.gameObject);
            if (orbit != null) Destroy(orbit.gameObject);
            foreach (var b in all)
                if (b.m != null) Destroy(b.m);
        }
    }
}
