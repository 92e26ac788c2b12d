using System;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace Cinderwake
{
    /// <summary>
    /// The heat meter, drawn with IMGUI near the bottom of the screen: a gradient bar with a glow,
    /// a mark at the hot threshold, the heat buff's icon and a label with the current value.
    /// While a notification sits on screen, or just after the inventory changes, the readout
    /// fades to a faint ghost so it never fights for attention with pickup messages.
    /// Its textures are generated at runtime.
    /// </summary>
    public class CinderwakeHeatHUD : MonoBehaviour
    {
        public static bool Enabled = true;
        public static bool FadeOnPickup = true;
        public static float FadedAlpha = 0.15f;

        private CharacterBody body;
        private CinderwakeHeat heat;
        private float alpha = 1f;       // eased toward full / faded
        private float shown;            // eased heat readout
        private float lastInventoryChange = -99f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            heat = GetComponent<CinderwakeHeat>();
        }

        // Track inventory churn AND notification visibility: both put something in front of
        // the readout, and either one fades it briefly.
        private float pollTimer;
        private bool notificationOnScreen;
        private Inventory watched;
        private void Update()
        {
            if (body == null) return;
            var inv = body.inventory;
            // Moves the subscription when the inventory object changes; OnDestroy removes the last
            // one.
            if (inv != watched)
            {
                if (watched != null) watched.onInventoryChanged -= OnInventoryChanged;
                watched = inv;
                if (watched != null) watched.onInventoryChanged += OnInventoryChanged;
            }
            pollTimer -= Time.unscaledDeltaTime;
            // FindObjectOfType scans the whole scene, so it runs every 0.2 s rather than every
            // frame.
            if (pollTimer <= 0f)
            {
                pollTimer = 0.2f;
                notificationOnScreen = FadeOnPickup && body.hasEffectiveAuthority
                    && UnityEngine.Object.FindObjectOfType<GenericNotification>() != null;
            }

            // Any inventory change keeps the readout dim for 4.5 s.
            bool dim = FadeOnPickup && (notificationOnScreen || Time.unscaledTime - lastInventoryChange < 4.5f);
            float target = dim ? FadedAlpha : 1f;
            // Example: fading from 1 down to 0.15 takes 0.17 s, and coming back takes 0.34 s.
            // Unscaled time keeps the rate the same when time scale changes.
            alpha = Mathf.MoveTowards(alpha, target, Time.unscaledDeltaTime * (dim ? 5f : 2.5f));
        }

        private void OnInventoryChanged()
        {
            lastInventoryChange = Time.unscaledTime;
        }

        private void OnDestroy()
        {
            if (watched != null) watched.onInventoryChanged -= OnInventoryChanged;
        }

        // ---- drawing ----------------------------------------------------------

        private static float drawAlpha = 1f;
        /// <summary>
        /// Every colour drawn is multiplied by drawAlpha, which OnGUI sets before drawing.
        /// </summary>
        private static Color A(Color c) { c.a *= drawAlpha; return c; }

        private static Texture2D gradTex, glowTex, solidTex;
        private static GUIStyle labelStyle, valueStyle;

        /// <summary>
        /// Static, so one set of assets is shared by all instances; anything Unity has destroyed is
        /// rebuilt.
        /// </summary>
        private static void EnsureAssets()
        {
            if (gradTex == null)
            {
                gradTex = new Texture2D(256, 1, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                for (int x = 0; x < 256; x++)
                {
                    float u = x / 255f;
                    // The first 60% blends Blue to Cyan and the rest blends Cyan to Core.
                    Color c = u < 0.6f
                        ? Color.Lerp(CinderwakeContent.Blue, CinderwakeContent.Cyan, u / 0.6f)
                        : Color.Lerp(CinderwakeContent.Cyan, CinderwakeContent.Core, (u - 0.6f) / 0.4f);
                    gradTex.SetPixel(x, 0, c);
                }
                gradTex.Apply();
            }
            if (glowTex == null)
            {
                // A-channel only: colour per draw keeps it tintable along with everything else
                glowTex = new Texture2D(64, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // The sixth power gives the glow a flat middle and sharp ends across the
                        // width. The square gives a softer fade over the height, and the alpha is
                        // squared again.
                        float dx = Mathf.Abs(x - 31.5f) / 32f, dy = Mathf.Abs(y - 15.5f) / 16f;
                        float v = Mathf.Clamp01(1f - Mathf.Max(Mathf.Pow(dx, 6f), dy * dy));
                        glowTex.SetPixel(x, y, new Color(1f, 1f, 1f, v * v));
                    }
                glowTex.Apply();
            }
            if (solidTex == null)
            {
                solidTex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                solidTex.SetPixel(0, 0, Color.white);
                solidTex.Apply();
            }
            if (labelStyle == null)
            {
                // GUI.skin can only be read inside OnGUI, which is why EnsureAssets is called from
                // there.
                labelStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerLeft };
                valueStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerRight };
            }
        }

        // Position and size of the readout, read every frame.
        public static float BottomOffset = 165f;
        public static float Scale = 1f;

        private void OnGUI()
        {
            if (!Enabled || body == null || heat == null) return;
            // Only the locally controlled player survivor sees the readout.
            if (!body.hasEffectiveAuthority || !body.isPlayerControlled) return;
            if (body.healthComponent == null || !body.healthComponent.alive) return;
            // Drawing happens only on Repaint, once per frame, and the readout is hidden while
            // time is stopped.
            if (Event.current.type != EventType.Repaint || Time.timeScale == 0f) return;
            EnsureAssets();
            drawAlpha = alpha;

            // Scale is relative to a ~1080p screen; Y is an offset from the bottom
            float scale = (Screen.height / 1080f) * Scale;
            // Example: a 1440-pixel-high screen gives a scale of 1.33, a 480 × 16 bar and a bottom
            // offset of 220.
            float w = 360f * scale;
            float h = 12f * scale;
            float x = (Screen.width - w) * 0.5f;
            float y = Screen.height - BottomOffset * scale;

            // Smoothing that doesn't depend on frame rate: about 63% of the gap closes in 1/12 s.
            shown = Mathf.Lerp(shown, heat.heat, 1f - Mathf.Exp(-12f * Time.unscaledDeltaTime));
            float fill = Mathf.Clamp01(shown / CinderwakeHeat.Max);
            bool hot = heat.IsHot;
            // Uses the raw heat, not the eased value, so the max label doesn't wait for the bar to
            // catch up.
            bool full = heat.heat >= CinderwakeHeat.Max - 0.5f;
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * (full ? 11f : 5.5f));

            // Heat glow under and behind the bar: stronger as it fills, throbbing when hot
            if (fill > 0.01f)
            {
                float ga = hot ? 0.25f + 0.35f * pulse : 0.15f;
                GUI.color = A(new Color(0.3f, 0.65f, 1f, ga));
                GUI.DrawTexture(new Rect(x - 10f * scale, y - 9f * scale, w * fill + 20f * scale, h + 18f * scale), glowTex);
            }

            // Black track behind the gradient fill
            GUI.color = A(new Color(0f, 0f, 0f, 0.7f));
            GUI.DrawTexture(new Rect(x - 3f * scale, y - 3f * scale, w + 6f * scale, h + 6f * scale), solidTex);
            GUI.color = A(new Color(0.08f, 0.1f, 0.16f, 0.95f));
            GUI.DrawTexture(new Rect(x, y, w, h), solidTex);

            // Fill — gradient lives in one texture, the fraction is pure UV
            GUI.color = A(Color.white);
            if (fill > 0f)
                GUI.DrawTextureWithTexCoords(new Rect(x, y, w * fill, h), gradTex, new Rect(0f, 0f, fill, 1f));

            // Top highlight for a little depth
            GUI.color = A(new Color(1f, 1f, 1f, 0.25f));
            GUI.DrawTexture(new Rect(x, y, w * fill, Mathf.Max(1f, 2f * scale)), solidTex);

            // Burning line at the 50 mark
            GUI.color = A(hot ? new Color(1f, 1f, 1f, 0.95f) : new Color(0.6f, 0.75f, 1f, 0.7f));
            // Half width matches HotThreshold / Max, but the two values aren't linked.
            GUI.DrawTexture(new Rect(x + w * 0.5f - 1f * scale, y - 4f * scale, 2f * scale, h + 8f * scale), solidTex);

            // The heat buff's icon, left of the bar
            var heatIcon = CinderwakeContent.heatBuff != null ? CinderwakeContent.heatBuff.iconSprite : null;
            if (heatIcon != null)
            {
                float iconSize = 26f * scale;
                GUI.color = A(hot ? Color.Lerp(CinderwakeContent.Cyan, Color.white, pulse * 0.6f) : CinderwakeContent.Cyan);
                GUI.DrawTexture(new Rect(x - iconSize - 8f * scale, y + h * 0.5f - iconSize * 0.5f, iconSize, iconSize), heatIcon.texture);
            }

            // Label on the left and value on the right, above the bar
            int fontSize = Mathf.Max(10, Mathf.RoundToInt(15f * scale));
            labelStyle.fontSize = fontSize;
            valueStyle.fontSize = fontSize + 2;
            var row = new Rect(x, y - 24f * scale, w, 22f * scale);
            string tag = full ? "HEAT  ·  MAX" : (hot ? "HEAT  ·  BURNING" : "HEAT");
            Shadowed(row, tag, labelStyle, hot ? new Color(0.85f, 0.97f, 1f) : new Color(0.6f, 0.75f, 0.95f), scale);
            // Shows the raw heat rounded to a whole number, not the eased bar value.
            string value = Mathf.RoundToInt(heat.heat).ToString();
            Shadowed(row, value, valueStyle, hot ? Color.white : new Color(0.7f, 0.85f, 1f), scale);
            // Resets the tint so later IMGUI drawing isn't coloured.
            GUI.color = Color.white;
        }

        private static void Shadowed(Rect r, string text, GUIStyle st, Color c, float s)
        {
            GUI.color = A(new Color(0f, 0f, 0f, 0.8f));
            st.normal.textColor = Color.black;
            // The shadow is offset 1.5 units times scale. The shared style's text colour is
            // changed on each call, so set it before every label.
            GUI.Label(new Rect(r.x + 1.5f * s, r.y + 1.5f * s, r.width, r.height), text, st);
            GUI.color = A(Color.white);
            st.normal.textColor = c;
            GUI.Label(r, text, st);
        }
    }
}
