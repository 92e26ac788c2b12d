using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Cinderwake
{
    /// <summary>
    /// The mod's own effects, built from plain particle systems, lines and lights in the
    /// palette of CinderwakeContent. One-shot effects (Burst, Tracer, Ring, Flash) remove
    /// themselves; the looping ones (Embers, Flames) live until their parent goes or until
    /// StopAndDestroy.
    /// </summary>
    public static class CinderwakeVFX
    {
        /// <summary>
        /// Looping embers on a transform. rate is per second and perMetre per metre the parent
        /// moves, so a still whip tip (0, 2.5) gives nothing and a swing sheds a trail. radius is
        /// the sphere they start in and rise their upward drift in m/s.
        /// </summary>
        public static ParticleSystem Embers(Transform parent, float rate, float size, float lifetime, Color color, float perMetre, float radius, float rise)
        {
            var ps = NewSystem("CW_Embers", parent, parent.position, color, size, lifetime, false);
            var main = ps.main;
            main.loop = true;
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.6f);
            main.maxParticles = 400;
            var emission = ps.emission;
            emission.rateOverTime = rate;
            emission.rateOverDistance = perMetre;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = Mathf.Max(0.01f, radius);
            if (rise != 0f)
            {
                var vel = ps.velocityOverLifetime;
                vel.enabled = true;
                vel.space = ParticleSystemSimulationSpace.World;
                vel.x = 0f;
                vel.y = rise;
                vel.z = 0f;
            }
            ps.Play();
            return ps;
        }

        /// <summary>
        /// One burst of count particles thrown out at up to speed m/s. sparks draws them as
        /// stretched streaks, gravity is the gravity multiplier (negative floats them up) and
        /// radius the sphere or cone base they start in. cone is the half-angle around direction:
        /// 55 sprays within 55 degrees of it (90 at most); no direction or 180 sprays every way.
        /// </summary>
        public static void Burst(Vector3 pos, int count, float speed, float size, float lifetime, Color color, bool sparks,
            float gravity, float radius, Vector3? direction = null, float cone = 180f)
        {
            if (count <= 0) return;
            var ps = NewSystem("CW_Burst", null, pos, color, size, lifetime, sparks);
            var main = ps.main;
            main.loop = false;
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.4f, speed);
            main.gravityModifier = gravity;
            main.maxParticles = count;
            var emission = ps.emission;
            emission.enabled = false;
            var shape = ps.shape;
            shape.radius = Mathf.Max(0.01f, radius);
            if (direction.HasValue && direction.Value.sqrMagnitude > 0.0001f && cone < 180f)
            {
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = Mathf.Min(cone, 90f);
                // The cone opens along local +Z.
                ps.transform.rotation = Quaternion.LookRotation(direction.Value);
            }
            else shape.shapeType = ParticleSystemShapeType.Sphere;
            ps.Emit(count);
            Object.Destroy(ps.gameObject, lifetime + 0.1f);
        }

        /// <summary>A glowing line from one point to another that thins and fades over duration.</summary>
        public static void Tracer(Vector3 from, Vector3 to, float width, float duration, Color color)
        {
            var go = new GameObject("CW_Tracer");
            var lr = NewLine(go, 2);
            lr.SetPosition(0, from);
            lr.SetPosition(1, to);
            // Thin at the hand, full width at the hit.
            lr.widthCurve = new AnimationCurve(new Keyframe(0f, 0.35f), new Keyframe(1f, 1f));
            Fade(go, lr, duration, width, color, 0f);
        }

        /// <summary>A flat ring on the ground that grows out to radius while it fades over duration.</summary>
        public static void Ring(Vector3 pos, float radius, float duration, Color color, float width)
        {
            const int n = 40;
            var go = new GameObject("CW_Ring");
            go.transform.position = pos;
            // Facing up lays the local XY circle flat, as for the anchor's circle.
            go.transform.rotation = Quaternion.LookRotation(Vector3.up);
            var lr = NewLine(go, n);
            lr.useWorldSpace = false;
            lr.loop = true;
            lr.alignment = LineAlignment.TransformZ;
            // A unit circle; CW_LineFade scales the transform up to the radius.
            for (int i = 0; i < n; i++)
            {
                float a = i * Mathf.PI * 2f / n;
                lr.SetPosition(i, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f));
            }
            Fade(go, lr, duration, width, color, radius);
        }

        /// <summary>A point light of the given range and intensity that dims to nothing over duration.</summary>
        public static void Flash(Vector3 pos, float range, float intensity, float duration, Color color)
        {
            var go = new GameObject("CW_Flash");
            go.transform.position = pos;
            var lt = go.AddComponent<Light>();
            lt.type = LightType.Point;
            lt.color = color;
            lt.range = range;
            lt.intensity = intensity;
            var f = go.AddComponent<CW_LightFade>();
            f.lt = lt;
            f.intensity = intensity;
            f.duration = duration;
        }

        /// <summary>
        /// Looping blue flames rising from pos: rate per second, size and lifetime of a tongue,
        /// speed its rise in m/s and radius the cone base. The cone points up; the star turns it
        /// into a sphere shell.
        /// </summary>
        public static ParticleSystem Flames(Transform parent, Vector3 pos, float rate, float size, float lifetime, float speed, float radius)
        {
            var ps = NewSystem("CW_Flames", parent, pos, Color.white, size, lifetime, false);
            var main = ps.main;
            main.loop = true;
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.6f, speed);
            main.maxParticles = 400;
            var emission = ps.emission;
            emission.rateOverTime = rate;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 12f;
            shape.radius = Mathf.Max(0.01f, radius);
            // The cone's axis is local +Z; -90 degrees about X tips it to world up.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            // White-hot at the base, cyan, then blue as it dies; fades in fast and out slowly.
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(CinderwakeContent.Core, 0f), new GradientColorKey(CinderwakeContent.Cyan, 0.35f), new GradientColorKey(CinderwakeContent.Blue, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
            var col = ps.colorOverLifetime;
            col.color = new ParticleSystem.MinMaxGradient(g);
            var sol = ps.sizeOverLifetime;
            sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.1f)));
            ps.Play();
            return ps;
        }

        /// <summary>
        /// Stops emitting and destroys the system after delay, left in the world so the live
        /// particles fade where they are even if the parent is destroyed first.
        /// </summary>
        public static void StopAndDestroy(ParticleSystem ps, float delay)
        {
            if (ps == null) return;
            ps.transform.SetParent(null, true);
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Object.Destroy(ps.gameObject, delay);
        }

        // ---------- building blocks ----------

        private static ParticleSystem NewSystem(string name, Transform parent, Vector3 pos, Color color, float size, float lifetime, bool sparks)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.position = pos;
            var ps = go.AddComponent<ParticleSystem>();
            // A new system plays at once with Unity's defaults, so it is stopped before it is set up.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            // Example: lifetime 0.5 and size 0.4 give particles living 0.3-0.5 s, 0.2-0.4 wide.
            main.startLifetime = new ParticleSystem.MinMaxCurve(lifetime * 0.6f, lifetime);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.5f, size);
            main.startColor = color;
            // World space leaves the particles behind a moving parent, which makes the trails.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(CinderwakeContent.FadeGradient(Color.white, Color.white));
            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            sol.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = SpriteMaterial(GlowTexture);
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            if (sparks)
            {
                r.renderMode = ParticleSystemRenderMode.Stretch;
                r.velocityScale = 0.04f;
                r.lengthScale = 2f;
            }
            return ps;
        }

        private static LineRenderer NewLine(GameObject go, int points)
        {
            var lr = go.AddComponent<LineRenderer>();
            lr.material = CinderwakeContent.GlowMaterial;
            lr.positionCount = points;
            lr.numCapVertices = 4;
            lr.shadowCastingMode = ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        private static void Fade(GameObject go, LineRenderer lr, float duration, float width, Color color, float radius)
        {
            var f = go.AddComponent<CW_LineFade>();
            f.lr = lr;
            f.duration = duration;
            f.width = width;
            f.color = color;
            f.radius = radius;
        }

        // ---------- sprite materials and generated textures ----------

        private static readonly Dictionary<Texture2D, Material> spriteMats = new Dictionary<Texture2D, Material>();

        /// <summary>An additive material showing tex, one shared per texture. Copy it before tinting.</summary>
        public static Material SpriteMaterial(Texture2D tex)
        {
            if (spriteMats.TryGetValue(tex, out var m) && m != null) return m;
            var shader = Shader.Find("Legacy Shaders/Particles/Additive") ?? Shader.Find("Sprites/Default");
            m = new Material(shader) { mainTexture = tex };
            // The additive shader doubles _TintColor, so mid grey shows the texture as it is.
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            spriteMats[tex] = m;
            return m;
        }

        private static Texture2D glow, corona, streak;

        /// <summary>A round soft glow with a hot centre.</summary>
        public static Texture2D GlowTexture => glow != null ? glow : glow = Make(64, 64, (x, y) =>
        {
            float d = Mathf.Sqrt(x * x + y * y);
            // Example: halfway out the halo is 0.22 and the core, which ends at d 0.3, adds none.
            return Mathf.Pow(Mathf.Clamp01(1f - d), 2.2f) + Mathf.Pow(Mathf.Clamp01(1f - d / 0.3f), 2f) * 0.5f;
        });

        /// <summary>A ragged halo: a soft disc whose edge wanders between 0.75 and 1 of the radius.</summary>
        public static Texture2D CoronaTexture => corona != null ? corona : corona = Make(128, 128, (x, y) =>
        {
            float d = Mathf.Sqrt(x * x + y * y);
            float a = Mathf.Atan2(y, x);
            // The noise is read on a circle, so the edge joins up where the angle wraps round.
            float edge = 0.75f + 0.25f * Mathf.PerlinNoise(3f + Mathf.Cos(a) * 1.8f, 3f + Mathf.Sin(a) * 1.8f);
            return Mathf.Pow(Mathf.Clamp01(1f - d / edge), 1.6f);
        });

        /// <summary>A thin horizontal streak, brightest in the middle, for the star's lens line.</summary>
        public static Texture2D StreakTexture => streak != null ? streak : streak = Make(128, 32, (x, y) =>
            Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(x)), 1.5f) * Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(y)), 5f));

        /// <summary>White pixels whose alpha is alpha(x, y), with x and y running -1..1 across the texture.</summary>
        private static Texture2D Make(int w, int h, System.Func<float, float, float> alpha)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(alpha((x + 0.5f) / w * 2f - 1f, (y + 0.5f) / h * 2f - 1f))));
            t.Apply();
            return t;
        }
    }

    /// <summary>Dims a flash light linearly to zero over duration, then removes it.</summary>
    public class CW_LightFade : MonoBehaviour
    {
        public Light lt;
        public float duration, intensity;
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= duration) { Destroy(gameObject); return; }
            if (lt != null) lt.intensity = intensity * (1f - age / duration);
        }
    }
}
