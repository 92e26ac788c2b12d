/*
 * Builds the character's skins from a fixed list of colour palettes: each palette becomes one
 * SkinDef whose renderers use tinted copies of the model's base materials and whose optional
 * cloak, hood and SK_ objects are switched on or off. CreateUnlockables registers an UnlockableDef
 * for each palette that has an unlock id and stores it on the palette. Apply reads that stored
 * field when it builds the SkinDefs, so CreateUnlockables must run first or every skin comes out
 * unlocked. Recolored materials are cached on each palette and icons in a dictionary keyed by
 * palette id, so repeated Apply calls reuse them. Achievement icons come from a matching embedded
 * png, otherwise from the generated quadrant icon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;

namespace Cinderwake
{
    // Skins: DEFAULT (Flamekeeper) + unlockable ones (palette swap).
    internal static class CinderwakeSkins
    {
        internal class Palette
        {
            /// <summary>
            /// id is reused as the skin name suffix, token part, icon cache key, material name
            /// suffix and SK_ object prefix; unlockId null means the skin is never locked.
            /// </summary>
            public string id, name, unlockId, achievementId;
            public Color cloak, armor, trim, suit, iconTop, iconRight, iconBottom, iconLeft;
            /// <summary>
            /// Multiplier on emissive strength; 1 leaves emission untouched.
            /// </summary>
            public float glow = 1f;
            /// <summary>
            /// Names of the optional cloak and hood objects this palette turns off; empty keeps all
            /// of them on.
            /// </summary>
            public string[] hide = new string[0];
            public UnlockableDef unlockable;
            /// <summary>
            /// One recolored material per base renderer index, filled by Apply and kept for later
            /// calls.
            /// </summary>
            public Material[] cache;
        }

        /// <summary>
        /// List order is skin order; index 0 is the default skin, which Apply leaves with the
        /// original materials.
        /// </summary>
        internal static readonly List<Palette> Palettes = new List<Palette>
        {
            new Palette { id = "DEFAULT", name = "Flamekeeper",
                cloak = H("#161a28"), armor = H("#2c3349"), trim = H("#4a5577"), suit = H("#14171f"),
                iconTop = H("#161a28"), iconRight = H("#4a5577"), iconBottom = H("#2c3349"), iconLeft = H("#5cc8ff") },
            new Palette { id = "KEEPER", name = "Keeper's Vestments", unlockId = "Skins.Cinderwake.Keeper",
                achievementId = "CinderwakeKeeper", cloak = H("#d9d0b9"), armor = H("#8a6a2e"), trim = H("#d1aa52"), suit = H("#1d2a52"),
                hide = new[] { "Cinderwake_Hood" },
                iconTop = H("#d9d0b9"), iconRight = H("#d1aa52"), iconBottom = H("#1d2a52"), iconLeft = H("#5cc8ff") },
            new Palette { id = "WAYFARER", name = "Wayfarer", unlockId = "Skins.Cinderwake.Wayfarer",
                achievementId = "CinderwakeWayfarer", cloak = H("#4a3b2c"), armor = H("#4b4f52"), trim = H("#9a643c"), suit = H("#24261c"),
                hide = new[] { "Cinderwake_CloakLong", "Cinderwake_CloakRunes" },
                iconTop = H("#4a3b2c"), iconRight = H("#9a643c"), iconBottom = H("#4b4f52"), iconLeft = H("#5cc8ff") },
            new Palette { id = "ILYA", name = "Ilya's Keepsake", unlockId = "Skins.Cinderwake.Ilya",
                achievementId = "CinderwakeIlya", cloak = H("#2b2232"), armor = H("#8e96a3"), trim = H("#d2d7df"), suit = H("#9a1c2e"),
                iconTop = H("#2b2232"), iconRight = H("#9a1c2e"), iconBottom = H("#8e96a3"), iconLeft = H("#5cc8ff") },
            new Palette { id = "CONSUMED", name = "Consumed", unlockId = "Skins.Cinderwake.Mastery",
                achievementId = "CinderwakeMastery", cloak = H("#3b3b3f"), armor = H("#0c0c10"), trim = H("#1c2231"), suit = H("#060608"), glow = 1.8f,
                hide = new[] { "Cinderwake_CloakLong", "Cinderwake_CloakRunes", "Cinderwake_Hood" },
                iconTop = H("#3b3b3f"), iconRight = H("#1c2231"), iconBottom = H("#0c0c10"), iconLeft = H("#9fe4ff") },
            new Palette { id = "HEART", name = "Heart of the World", unlockId = "Skins.Cinderwake.GrandMastery",
                achievementId = "CinderwakeGrandMastery", cloak = H("#e8eef6"), armor = H("#b6c6dc"), trim = H("#7fa8da"), suit = H("#2a3d68"), glow = 1.5f,
                hide = new[] { "Cinderwake_CloakLong", "Cinderwake_CloakRunes" },
                iconTop = H("#e8eef6"), iconRight = H("#7fa8da"), iconBottom = H("#2a3d68"), iconLeft = H("#e6faff") },
        };

        /// <summary>
        /// Parses a "#rrggbb" string; the success flag is ignored.
        /// </summary>
        private static Color H(string hex) { Color c; ColorUtility.TryParseHtmlString(hex, out c); return c; }

        internal static void CreateUnlockables(bool unlockAll)
        {
            foreach (var p in Palettes)
            {
                // Only the default palette has no unlockId, so it gets no UnlockableDef.
                if (p.unlockId == null) continue;
                var def = ScriptableObject.CreateInstance<UnlockableDef>();
                def.cachedName = p.unlockId;
                // Token the RoR2 achievement panel renders.
                def.nameToken = "ACHIEVEMENT_" + p.achievementId.ToUpperInvariant() + "_NAME";
                // Looks for an embedded resource such as "achKEEPER.png" first, falling back to
                // the generated palette icon.
                def.achievementIcon = LoadEmbeddedSprite("ach" + p.id + ".png") ?? MakeSkinIcon(p);
                ContentAddition.AddUnlockableDef(def);
                // With unlockAll the def is still registered, but the skin gets no unlockable and
                // is always available.
                p.unlockable = unlockAll ? null : def;
            }
        }

        internal static void Apply(Transform modelRoot)
        {
            // Capture defaults BEFORE ModelSkinController applies a skin (which mutates renderers).
            var model = modelRoot.GetComponent<CharacterModel>();
            // Without base renderers there is nothing to recolor, so setup stops loudly here
            // instead of building empty skins.
            if (model == null || model.baseRendererInfos == null || model.baseRendererInfos.Length == 0)
                throw new Exception("No CharacterModel renderers on " + modelRoot.name);
            var defaults = model.baseRendererInfos;

            // Gather child objects by name.
            var objs = new List<GameObject>();
            // Includes inactive children, so objects hidden by the prefab still get an activation
            // entry in every skin.
            foreach (var t in modelRoot.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("SK_") || t.name == "Cinderwake_CloakLong" || t.name == "Cinderwake_CloakRunes" || t.name == "Cinderwake_Hood")
                    objs.Add(t.gameObject);

            var skins = new SkinDef[Palettes.Count];
            for (int pi = 0; pi < Palettes.Count; pi++)
            {
                var p = Palettes[pi];
                // The cache is sized from the first model seen and indexed by renderer position.
                if (p.cache == null) p.cache = new Material[defaults.Length];
                var ris = new CharacterModel.RendererInfo[defaults.Length];
                for (int i = 0; i < defaults.Length; i++)
                {
                    ris[i] = defaults[i];
                    // Palette 0 keeps the default materials unchanged.
                    if (pi != 0)
                    {
                        if (p.cache[i] == null)
                            p.cache[i] = Recolor(defaults[i].defaultMaterial, p);
                        ris[i].defaultMaterial = p.cache[i];
                    }
                }
                var defParams = ScriptableObject.CreateInstance<SkinDefParams>();
                defParams.rendererInfos = ris;
                defParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[objs.Count];
                for (int i = 0; i < objs.Count; i++)
                {
                    string n = objs[i].name;
                    // SK_ objects are palette-specific: "SK_KEEPER_x" is active only for KEEPER.
                    // Every other gathered object stays on unless listed in hide, so CONSUMED
                    // turns off both cloaks and the hood.
                    bool on = n.StartsWith("SK_") ? n.StartsWith("SK_" + p.id + "_") : Array.IndexOf(p.hide, n) < 0;
                    defParams.gameObjectActivations[i] = new SkinDefParams.GameObjectActivation { gameObject = objs[i], shouldActivate = on };
                }
                // Empty arrays rather than null for the replacement lists this skin does not use.
                defParams.meshReplacements = new SkinDefParams.MeshReplacement[0];
                defParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];
                defParams.minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];

                var skin = ScriptableObject.CreateInstance<SkinDef>();
                skin.name = "skinCinderwake" + p.id;
                skin.nameToken = "CINDERWAKE_SKIN_" + p.id + "_NAME";
                // Uses the same cached sprite that CreateUnlockables may already have made for
                // this palette.
                skin.icon = MakeSkinIcon(p);
                skin.baseSkins = new SkinDef[0];
                // Null unless CreateUnlockables ran earlier without unlockAll.
                skin.unlockableDef = p.unlockable;
                skin.rootObject = modelRoot.gameObject;
                skin.skinDefParams = defParams;
                skins[pi] = skin;
            }

            var ctrl = modelRoot.GetComponent<ModelSkinController>();
            // Reuses an existing controller, and its skins array is replaced wholesale with one
            // entry per palette in list order.
            if (ctrl == null) ctrl = modelRoot.gameObject.AddComponent<ModelSkinController>();
            ctrl.skins = skins;
        }

        private static Material Recolor(Material src, Palette p)
        {
            // A renderer without a material keeps a null slot in the cache, so Recolor is tried
            // again on the next Apply.
            if (src == null) return null;
            var m = new Material(src);
            m.name = src.name + "_" + p.id;
            string n = src.name;
            Color? tint = null;
            // ArmorTrim is tested before Armor because the longer name also contains "Armor";
            // materials matching none of the four names keep their colour.
            if (n.Contains("ArmorTrim")) tint = p.trim;
            else if (n.Contains("Armor")) tint = p.armor;
            else if (n.Contains("Undersuit")) tint = p.suit;
            else if (n.Contains("Cloak")) tint = p.cloak;
            if (tint.HasValue && m.HasProperty("_Color"))
                m.SetColor("_Color", tint.Value);
            // Only palettes with glow other than 1 touch emission, so for CONSUMED at 1.8 an
            // _EmPower of 2 becomes 3.6.
            if (p.glow != 1f && (n.Contains("Emissive") || n.Contains("Blade")))
            {
                if (m.HasProperty("_EmPower")) m.SetFloat("_EmPower", m.GetFloat("_EmPower") * p.glow);
                if (m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", m.GetColor("_EmissionColor") * p.glow);
            }
            return m;
        }

        /// <summary>
        /// Keyed by palette id so skin icons and fallback achievement icons share one sprite per
        /// palette.
        /// </summary>
        private static readonly Dictionary<string, Sprite> iconCache = new Dictionary<string, Sprite>();

        // 128px diagonal quadrant icon with a border. Cached: same sprite instance per palette.
        private static Sprite MakeSkinIcon(Palette p)
        {
            Sprite cached;
            if (iconCache.TryGetValue(p.id, out cached)) return cached;
            // C is the centre; dx and dy are measured from pixel centres, so they range from -63.5
            // to 63.5.
            const int S = 128, C = S / 2;
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            var ring = new Color(0.05f, 0.06f, 0.09f);
            for (int y = 0; y < S; y++)
            for (int x = 0; x < S; x++)
            {
                float dx = x - C + 0.5f, dy = y - C + 0.5f;
                Color col;
                // Draws the centre cross (about 4 px wide) and both diagonals as dark lines. The
                // rest splits into four triangles: pixel (100, 80) has dx 36.5 and dy 16.5, so it
                // falls in the right quadrant.
                if (Mathf.Abs(dx) < 2f || Mathf.Abs(dy) < 2f || Mathf.Abs(Mathf.Abs(dx) - Mathf.Abs(dy)) < 1.5f)
                    col = ring;
                else if (dy > Mathf.Abs(dx)) col = p.iconTop;
                else if (-dy > Mathf.Abs(dx)) col = p.iconBottom;
                else if (dx > 0) col = p.iconRight;
                else col = p.iconLeft;
                // A 3 px frame on every edge overrides the quadrant colours.
                if (x < 3 || y < 3 || x >= S - 3 || y >= S - 3) col = ring;
                tex.SetPixel(x, y, col);
            }
            // Uploads the pixels; without it the sprite would show the blank texture.
            tex.Apply();
            var sprite = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f));
            iconCache[p.id] = sprite;
            return sprite;
        }

        // "ach<PAL>.png" embedded png -> Sprite (null when the file isn't there).
        internal static Sprite LoadEmbeddedSprite(string file)
        {
            var asm = typeof(CinderwakeSkins).Assembly;
            foreach (var rn in asm.GetManifestResourceNames())
            {
                // Suffix match: the first resource whose name ends with the file name wins,
                // whatever its namespace prefix.
                if (!rn.EndsWith(file)) continue;
                using (var s = asm.GetManifestResourceStream(rn))
                {
                    if (s == null) return null;
                    var ms = new MemoryStream();
                    s.CopyTo(ms);
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // LoadImage resizes the 2x2 placeholder to the png's real size; an undecodable
                    // image yields null so the caller falls back to the generated icon.
                    if (!tex.LoadImage(ms.ToArray())) return null;
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
            return null;
        }
    }
}
