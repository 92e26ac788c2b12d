/*
 * Holds assets and helpers shared across the code: buff and effect references, a colour palette,
 * lazily built materials and a texture, and small factories for trails, gradients and effects.
 * TryLoad loads an addressable asset synchronously and turns both a null result and an exception
 * into a warning plus null. GlowMaterial, Metal and SoftLineTexture each build their object on
 * first use and then reuse it. GlowMaterial draws with SoftLineTexture, and trails and line
 * renderers use that material.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace Cinderwake
{
    public static class CinderwakeContent
    {
        public static BuffDef heatBuff;
        public static BuffDef wildfireBuff;
        public static GameObject hitEffect;
        public static GameObject explosionEffect;

        // Palette
        public static readonly Color Blue = new Color(0.18f, 0.42f, 1f);
        public static readonly Color Cyan = new Color(0.36f, 0.78f, 1f);
        public static readonly Color Core = new Color(0.9f, 0.98f, 1f);

        /// <summary>
        /// Either field can be null if its key fails to load. PlayEffect ignores a null prefab.
        /// </summary>
        public static void LoadEffects()
        {
            // Referenced straight from vanilla's addressables (no custom bundle dependencies).
            hitEffect = TryLoad<GameObject>("RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab");
            explosionEffect = TryLoad<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab");
        }

        public static T TryLoad<T>(string key) where T : Object
        {
            try
            {
                // WaitForCompletion blocks until the load finishes, so this is only suited to
                // setup time.
                T asset = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
                if (asset == null) CinderwakePlugin.Log.LogWarning("[Cinderwake] Optional asset not found: " + key);
                return asset;
            }
            catch (System.Exception e)
            {
                CinderwakePlugin.Log.LogWarning("[Cinderwake] Optional asset not found: " + key + " - " + e.Message);
                return null;
            }
        }

        // ---------- shared materials / gradients ----------

        private static Material glowMat;
        public static Material GlowMaterial
        {
            get
            {
                if (glowMat == null)
                {
                    // Falls back to Sprites/Default when the additive particle shader is not
                    // available.
                    var shader = Shader.Find("Legacy Shaders/Particles/Additive") ?? Shader.Find("Sprites/Default");
                    glowMat = new Material(shader) { mainTexture = SoftLineTexture };
                }
                return glowMat;
            }
        }

        public static Material Metal(Color c)
        {
            // The m != null test also catches a cached material that has been destroyed, so it is
            // rebuilt. Keys match only on exactly equal Color values.
            if (metalMats.TryGetValue(c, out var m) && m != null) return m;
            // Tries the game's own shader first, then Standard, then Sprites/Default.
            Shader sh = TryLoad<Shader>("RoR2/Base/Shaders/HGStandard.shader") ?? Shader.Find("Standard") ?? Shader.Find("Sprites/Default");
            m = new Material(sh);
            m.SetColor("_Color", c);
            // HasProperty guards let the same setup work on whichever shader was found. Smoothness
            // is set under both common property names.
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", Texture2D.whiteTexture);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.65f);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.65f);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0.8f);
            metalMats[c] = m;
            return m;
        }
        private static readonly Dictionary<Color, Material> metalMats = new Dictionary<Color, Material>();

        private static Texture2D softLine;
        public static Texture2D SoftLineTexture
        {
            get
            {
                if (softLine != null) return softLine;
                const int len = 64;
                // The texture is 8 pixels wide and 64 tall, and only the Y axis varies, giving a
                // profile across the line's width.
                softLine = new Texture2D(8, len, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                for (int y = 0; y < len; y++)
                {
                    // For y = 0, d = 0.984, and for y = 31, d = 0.016.
                    float d = Mathf.Abs((y + 0.5f) / len * 2f - 1f); // 0 center -> 1 edge
                    float soft = Mathf.Pow(Mathf.Clamp01(1f - d), 2.2f);          // wide glow halo
                    // The core is nonzero only where d < 1 / 3.2, about the middle 31% of the
                    // width.
                    float core = Mathf.Pow(Mathf.Clamp01(1f - d * 3.2f), 2f);      // hot center
                    var c = Color.Lerp(new Color(1, 1, 1, soft), Color.white, core * 0.6f);
                    // At the centre, soft + 0.4 × core is about 1.4, clamped to 1. At the edge it
                    // is near 0, so the line fades out sideways.
                    c.a = Mathf.Clamp01(soft + core * 0.4f);
                    for (int x = 0; x < 8; x++) softLine.SetPixel(x, y, c);
                }
                // Apply uploads the pixels set above. Without it the texture would not show the
                // new values.
                softLine.Apply();
                return softLine;
            }
        }

        public static TrailRenderer AddTrail(Transform parent, float width, float time)
        {
            var go = new GameObject("CinderwakeTrail");
            go.transform.SetParent(parent, false);
            var tr = go.AddComponent<TrailRenderer>();
            tr.material = GlowMaterial;
            tr.time = time;
            tr.minVertexDistance = 0.05f;
            tr.widthMultiplier = width;
            // The trail is full width at its head and tapers to zero at its tail.
            tr.widthCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            tr.colorGradient = FadeGradient(Core, Blue);
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            tr.receiveShadows = false;
            return tr;
        }

        public static Gradient FadeGradient(Color head, Color tail)
        {
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(head, 0f), new GradientColorKey(tail, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            return g;
        }

        public static void PlayEffect(GameObject prefab, Vector3 pos, float scale)
        {
            if (prefab == null) return;
            EffectManager.SpawnEffect(prefab, new EffectData { origin = pos, scale = scale }, true);
        }
    }
}
