/*
 * Builds a temporary shrine lantern marker for an anchor point and removes it when its time runs
 * out. Place first clears any earlier lantern, then puts primitive parts, flames, embers, a light
 * and a ground circle under a fresh marker object. It also attaches CW_AnchorPulse, which animates
 * those pieces every frame from its own timer. Expiry is tracked twice: CinderwakeAnchor's Update
 * clears the marker at expireTime, and the pulse shrinks the lantern out just before that. Clear
 * destroys the marker and the two materials made for each lantern, and OnDestroy calls Clear as
 * well.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Cinderwake
{
    /// <summary>Ember Anchor marker: a small shrine lantern with glass panels, a glowing heart, flames and a glowing ground circle. It expires after <see cref="Lifetime"/> seconds.</summary>
    public class CinderwakeAnchor : MonoBehaviour
    {
        /// <summary>
        /// The same value sets expireTime and the pulse's lifetime, so the pulse's fade and
        /// shrink-out end at the moment Update clears the marker.
        /// </summary>
        public const float Lifetime = 10f;

        /// <summary>
        /// Keeps the last placed point even after Clear, so check HasAnchor before using it.
        /// </summary>
        public Vector3 position;
        private float expireTime;
        private GameObject marker;
        // Made anew for each lantern, so Clear destroys them with the marker.
        private Material glass, heartGlow;

        /// <summary>
        /// Checks the time as well as the marker, so the anchor counts as gone from the moment it
        /// expires, even before Update clears it that frame.
        /// </summary>
        public bool HasAnchor => marker != null && Time.time < expireTime;

        public void Place(Vector3 pos)
        {
            // Clearing first means only one lantern exists per component, and the old lantern's
            // own materials are freed before new ones are made.
            Clear();
            position = pos;
            expireTime = Time.time + Lifetime;

            // A random turn about Y means the panels and finial face a different way at each
            // placement.
            float yaw = Random.Range(0f, 360f);
            marker = new GameObject("CW_ShrineLantern");
            marker.transform.position = pos;
            marker.transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            // The parts hang under this separate root so CW_AnchorPulse can scale, bob and spin
            // them, while the light and circle, parented to marker, stay still.
            var root = new GameObject("Lantern").transform;
            root.SetParent(marker.transform, false);

            // Metal caches materials by colour, so these two are shared and Clear does not destroy
            // them, unlike glass and heartGlow.
            Material metal = CinderwakeContent.Metal(new Color(0.85f, 0.66f, 0.3f));
            Material dark = CinderwakeContent.Metal(new Color(0.16f, 0.13f, 0.1f));

            // Base: dark plinth, brass band, four corner posts
            Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.04f, 0f), new Vector3(0.5f, 0.04f, 0.5f), dark);
            Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.11f, 0f), new Vector3(0.42f, 0.03f, 0.42f), metal);
            for (int i = 0; i < 4; i++)
            {
                // Angles of 45, 135, 225 and 315 degrees put the posts on the diagonals at radius
                // 0.17, between the panels at 0, 90, 180 and 270 degrees.
                float a = i * Mathf.PI / 2f + Mathf.PI / 4f;
                Part(root, PrimitiveType.Cube, new Vector3(Mathf.Cos(a) * 0.17f, 0.43f, Mathf.Sin(a) * 0.17f), new Vector3(0.05f, 0.6f, 0.05f), metal);
            }

            // Four flat glass panels around the heart, each facing outward
            glass = new(Shader.Find("Sprites/Default")) { color = new Color(0.45f, 0.82f, 1f, 0.22f) };
            for (int i = 0; i < 4; i++)
            {
                Transform panel = Part(root, PrimitiveType.Cube, Vector3.zero, new Vector3(0.24f, 0.52f, 0.01f), glass);
                float a = i * Mathf.PI / 2f;
                Vector3 outward = new(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // The panel's thin Z side is turned outward by LookRotation. For example, i = 1
                // gives outward (0, 0, 1) and a panel at (0, 0.43, 0.13).
                panel.localPosition = outward * 0.13f + Vector3.up * 0.43f;
                panel.localRotation = Quaternion.LookRotation(outward);
            }

            // Top assembly: plate, dark ring, seat
            Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.75f, 0f), new Vector3(0.46f, 0.03f, 0.46f), metal);
            Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.82f, 0f), new Vector3(0.32f, 0.05f, 0.32f), dark);
            Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.90f, 0f), new Vector3(0.18f, 0.04f, 0.18f), metal);

            // Finial topper - gold orb with two angled wings and a crossbar
            Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.98f, 0f), new Vector3(0.09f, 0.09f, 0.09f), metal);
            // The two wings mirror each other, tilted -25 and +25 degrees about Z.
            Part(root, PrimitiveType.Cube, new Vector3(-0.1f, 1.04f, 0f), new Vector3(0.025f, 0.14f, 0.025f), metal).localRotation = Quaternion.Euler(0f, 0f, -25f);
            Part(root, PrimitiveType.Cube, new Vector3(0.1f, 1.04f, 0f), new Vector3(0.025f, 0.14f, 0.025f), metal).localRotation = Quaternion.Euler(0f, 0f, 25f);
            Part(root, PrimitiveType.Cube, new Vector3(0f, 1.10f, 0f), new Vector3(0.14f, 0.025f, 0.025f), metal);

            // Gathering flame and glow
            Transform heart = Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.33f, 0f), new Vector3(0.11f, 0.15f, 0.11f), heartGlow = new Material(Shader.Find("Sprites/Default")) { color = CinderwakeContent.Core });
            CinderwakeVFX.Flames(root, root.position + Vector3.up * 0.22f, 26f, 0.32f, 0.45f, 0.35f, 0.05f);
            var glow = new GameObject("Glow"); glow.transform.SetParent(root, false); glow.transform.localPosition = new Vector3(0f, 0.4f, 0f);
            CinderwakeVFX.Embers(glow.transform, 6f, 0.12f, 1.4f, CinderwakeContent.Cyan, 0f, 0.15f, 1.5f);

            // Pulse driver (also handles the shrink-out before expiry)
            var pulse = marker.AddComponent<CW_AnchorPulse>();
            pulse.lifetime = Lifetime;
            pulse.body = root;
            pulse.heart = heart;

            // Light
            var lg = new GameObject("Light"); lg.transform.SetParent(marker.transform, false); lg.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            var light = lg.AddComponent<Light>();
            light.color = CinderwakeContent.Cyan;
            light.range = 9f;
            light.intensity = 3f;
            // The light's intensity of 3 only lasts until the pulse's first Update overwrites it.
            pulse.lt = light;

            // Glowing circle on the ground
            var cg = new GameObject("Circle"); cg.transform.SetParent(marker.transform, false);
            var lr = cg.AddComponent<LineRenderer>();
            lr.material = CinderwakeContent.GlowMaterial;
            lr.loop = true;
            lr.useWorldSpace = false;
            // The 48 points are left unset here, because the pulse rewrites every position each
            // frame.
            lr.positionCount = 48;
            lr.widthMultiplier = 0.18f;
            lr.alignment = LineAlignment.TransformZ;
            // The pulse writes the ring in local X/Y. Turning local Z to world up lays that plane
            // flat, and TransformZ alignment keeps the line facing up, so the ring lies on the
            // ground 0.06 above the marker.
            cg.transform.rotation = Quaternion.LookRotation(Vector3.up);
            lr.shadowCastingMode = ShadowCastingMode.Off;
            pulse.lr = lr;

            // These one-shot effects are not parented to marker, so Clear does not remove them.
            CinderwakeVFX.Ring(pos, 3f, 0.4f, CinderwakeContent.Cyan, 0.25f);
            CinderwakeVFX.Flash(pos + Vector3.up, 6f, 3f, 0.3f, CinderwakeContent.Cyan);
        }

        /// <summary>
        /// Removes the collider so the decoration blocks nothing. It uses sharedMaterial so every
        /// panel references the one glass material that Clear destroys.
        /// </summary>
        private static Transform Part(Transform parent, PrimitiveType t, Vector3 pos, Vector3 scale, Material mat)
        {
            var go = GameObject.CreatePrimitive(t);
            Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            return go.transform;
        }

        /// <summary>
        /// glass and heartGlow are destroyed without being set to null. The next Place assigns new
        /// ones before Clear could run again.
        /// </summary>
        public void Clear()
        {
            if (marker != null) Object.Destroy(marker);
            if (glass != null) Object.Destroy(glass);
            if (heartGlow != null) Object.Destroy(heartGlow);
            marker = null;
        }

        private void Update()
        {
            // This Update ends the lantern on time even when no caller checks HasAnchor.
            if (marker != null && Time.time >= expireTime) Clear();
        }

        /// <summary>
        /// Destroying the component also removes its marker and per-lantern materials.
        /// </summary>
        private void OnDestroy() { Clear(); }
    }

    /// <summary>Shrine lantern: idle bob and spin, pop-in on spawn, shrink-out before expiry, and a pulsing light and ground circle.</summary>
    public class CW_AnchorPulse : MonoBehaviour
    {
        public LineRenderer lr;
        public Light lt;
        public float lifetime;
        public Transform body;
        public Transform heart;

        /// <summary>
        /// Seconds since this component was added, which is when Place ran. Every animation phase
        /// is measured from here.
        /// </summary>
        private float t;

        private void Update()
        {
            t += Time.deltaTime;
            // Pulse value between 0 and 1 at 6 rad/s, one cycle about every 1.05 s.
            float p = 0.5f + 0.5f * Mathf.Sin(t * 6f);
            // Stays 1 until the last 2 seconds, then falls linearly. With lifetime 10 and t = 9,
            // fade = 0.5.
            float fade = (lifetime - t) < 2f ? Mathf.Clamp01((lifetime - t) / 2f) : 1f;

            // Pop in on spawn, shrink out in the last moments before expiry
            float unfold = Mathf.Clamp01(t / 0.25f);
            // u = 0 gives 0 and u = 1 gives 1. At u = 0.5 the value is about 1.088, so the lantern
            // overshoots by roughly 9% during its 0.25 s pop-in.
            unfold = 1f + 2.70158f * Mathf.Pow(unfold - 1f, 3f) + 1.70158f * Mathf.Pow(unfold - 1f, 2f); // easeOutBack
            // Goes from 1 to 0 over the final 0.35 s, reaching 0 exactly at lifetime.
            float vanish = (lifetime - t) < 0.35f ? Mathf.Clamp01((lifetime - t) / 0.35f) : 1f;

            if (body != null)
            {
                // The parts were built at unit scale, so 1.35 is the lantern's resting size.
                float scale = 1.35f * unfold * vanish;
                body.localScale = Vector3.one * scale;
                // Bobs between 0 and 0.1 above the marker.
                body.localPosition = new Vector3(0f, 0.05f + 0.05f * Mathf.Sin(t * 2.2f), 0f);
                // Spins at 20 degrees per second with a tilt wobble of up to 3 degrees on X and Z.
                body.localRotation = Quaternion.Euler(3f * Mathf.Sin(t * 1.7f), t * 20f, 3f * Mathf.Cos(t * 1.3f));
            }
            // The heart swings between 0.85 and 1.15 of its built size.
            if (heart != null) heart.localScale = new Vector3(0.11f, 0.15f, 0.11f) * (0.85f + 0.3f * p);

            // The ring radius breathes between 1.3 and 1.5 in step with the heart.
            float r = 1.3f + 0.2f * p;
            if (lr != null)
            {
                for (int i = 0; i < lr.positionCount; i++)
                {
                    // Spreads the points over one full turn. loop = true closes the gap between
                    // the last and first points.
                    float a = i / (float)lr.positionCount * Mathf.PI * 2f;
                    lr.SetPosition(i, new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0.06f));
                }
                var c = Color.Lerp(CinderwakeContent.Cyan, Color.white, p * 0.4f);
                c.a = 0.8f * fade;
                lr.startColor = lr.endColor = c;
            }
            // Intensity runs from 2.5 to 4.5 and is scaled down by fade in the last 2 seconds.
            if (lt != null) lt.intensity = (2.5f + 2f * p) * fade;
        }
    }
}
