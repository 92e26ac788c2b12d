/*
 * Registers a playable survivor by cloning the game's base Merc body and display prefabs, hiding
 * the Merc meshes and parenting a model from the plugin's own asset bundle under them. Awake runs
 * each setup stage through Step, which catches exceptions and records them in
 * CinderwakeStatus.Errors, so one stage can fail while later ones still run. Only a missing or
 * unreadable bundle, a missing model, or a failed body or survivor stage stops setup early. Shared
 * state flows through instance fields: the bundle and model feed the body and display builders,
 * bodyPrefab and the scepter skill defs feed later stages, and config entries bound early are read
 * by the body, skill and text stages. OnGUI reports the recorded errors in the menus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Cinderwake.SkillStates;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Cinderwake
{
    /// <summary>
    /// Hard dependencies on the R2API modules must load first; the options mod and Ancient Scepter
    /// are soft, so they only affect load order when installed. Every player in a session needs the
    /// mod, but their plugin versions may differ.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.DifferentModVersionsAreOk)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class CinderwakePlugin : BaseUnityPlugin
    {
        public const string GUID = "com.cinderwake.survivor";
        public const string NAME = "Cinderwake";
        public const string VERSION = "0.18.0";

        /// <summary>
        /// One colour used for the body, the Heat buff, the survivor entry and the menu notice.
        /// </summary>
        private static readonly Color BodyColor = new Color(0.36f, 0.78f, 1f);
        /// <summary>
        /// Built-in size factor applied before the user's Scale setting, so a Scale of 1.0 still
        /// gives 1.25 times the imported size.
        /// </summary>
        public const float BaseScale = 1.25f;

        /// <summary>
        /// Static so helper methods and other classes can log without a plugin reference; Awake
        /// assigns it before anything else runs.
        /// </summary>
        internal static ManualLogSource Log;

        private ConfigEntry<float> cfgScale, cfgYOffset;
        private ConfigEntry<bool> cfgHopooShader, cfgDumpHierarchy;
        /// <summary>
        /// These HUD settings are copied into static fields on CinderwakeHeatHUD in Awake and
        /// recopied whenever they change, so the bar reacts without a restart.
        /// </summary>
        private ConfigEntry<bool> cfgHud;
        private ConfigEntry<float> cfgHudOffset, cfgHudScale;

        /// <summary>
        /// Bound inside BindExtraConfig rather than Awake, so they stay null if that stage fails.
        /// </summary>
        internal ConfigEntry<bool> cfgRetargetItems, cfgCssIntro, cfgUnlockAllSkins;
        /// <summary>
        /// Merc model roots that the new model was attached under, kept so skins can be applied
        /// after both prefabs exist. displayModelRoot stays null if the fallback display is used.
        /// </summary>
        private Transform bodyModelRoot, displayModelRoot;

        /// <summary>
        /// Bound in BindExtraConfig and read once by CreateBody, so a change takes effect only
        /// after a restart.
        /// </summary>
        internal ConfigEntry<float> cfgHealth, cfgDamage, cfgSpeed, cfgArmor, cfgSprint;
        /// <summary>
        /// Balance entries. Damage and duration values are pushed into Tuning on every change,
        /// while cooldowns are read once when the skill defs are built.
        /// </summary>
        internal ConfigEntry<float> bFlicker, bFlickerFin, bWisp, bComet, bCometCd, bGrapple, bGrappleCd,
            bWake, bWakeCd, bAnchor, bAnchorCd, bNovaContact, bNovaMin, bNovaMax, bNovaCd, bWildDur, bWildCd;
        /// <summary>
        /// Set in Awake before any setup stage runs, so code called from those stages can reach the
        /// plugin's config entries.
        /// </summary>
        internal static CinderwakePlugin Instance;
        internal Sprite portrait;

        /// <summary>
        /// Kept open for the plugin's lifetime, because LoadSprite and CreateBody load assets from
        /// it after Awake has opened it.
        /// </summary>
        private AssetBundle bundle;
        private GameObject modelPrefab;
        private GameObject bodyPrefab, displayPrefab;
        /// <summary>
        /// True only when no stage recorded any error, optional stages included.
        /// </summary>
        private bool loadedOk;
        /// <summary>
        /// Upgraded special skills. They are built in CreateSkills but are never placed in a skill
        /// family; RegisterScepter passes them to Ancient Scepter.
        /// </summary>
        private SkillDef scepterNova, scepterWild;
        /// <summary>
        /// Looked up once through reflection, because the transform pairs array is not reachable
        /// through ChildLocator's normal API. It is null when the field is absent, and
        /// RetargetChildLocator checks for that.
        /// </summary>
        private static readonly FieldInfo pairsField = typeof(ChildLocator).GetField("transformPairs",
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        void Awake()
        {
            // Must come first, since Step and Fail both write through Log.
            Log = Logger;
            cfgScale = Config.Bind("Model", "Scale", 1.0f,
                "Extra model size multiplier (the model is already 25% larger by default).");
            cfgYOffset = Config.Bind("Model", "YOffset", 0.0f, "Move the model up/down (meters).");
            cfgHopooShader = Config.Bind("Model", "UseHopooShader", true,
                "Convert materials to the game's HGStandard shader. Set to false if the model looks invisible or wrong.");
            cfgDumpHierarchy = Config.Bind("Debug", "DumpMercHierarchy", false,
                "Write the base model hierarchy to the log.");
            cfgHud = Config.Bind("HUD", "ShowHeatBar", true, "Show the Heat bar at the bottom of the screen.");
            cfgHudOffset = Config.Bind("HUD", "BottomOffset", 165f, "Distance of the bar from the bottom of the screen (1080p pixels).");
            cfgHudScale = Config.Bind("HUD", "Scale", 1.0f, "Heat bar size multiplier.");
            var cfgHudFade = Config.Bind("HUD", "FadeOnItemPickup", true,
                "Make the Heat bar see-through while an item pickup notification is on screen.");
            var cfgHudFadeAlpha = Config.Bind("HUD", "FadedOpacity", 0.15f,
                "Opacity of the Heat bar while faded (0 = invisible, 1 = solid).");
            CinderwakeHeatHUD.FadeOnPickup = cfgHudFade.Value;
            // Opacity is clamped to 0..1, so a stored 1.5 becomes 1 and -0.2 becomes 0.
            CinderwakeHeatHUD.FadedAlpha = Mathf.Clamp01(cfgHudFadeAlpha.Value);
            cfgHudFade.SettingChanged += (o, e) => CinderwakeHeatHUD.FadeOnPickup = cfgHudFade.Value;
            cfgHudFadeAlpha.SettingChanged += (o, e) => CinderwakeHeatHUD.FadedAlpha = Mathf.Clamp01(cfgHudFadeAlpha.Value);
            CinderwakeHeatHUD.Enabled = cfgHud.Value;
            CinderwakeHeatHUD.BottomOffset = cfgHudOffset.Value;
            CinderwakeHeatHUD.Scale = cfgHudScale.Value;
            cfgHud.SettingChanged += (o, e) => CinderwakeHeatHUD.Enabled = cfgHud.Value;
            cfgHudOffset.SettingChanged += (o, e) => CinderwakeHeatHUD.BottomOffset = cfgHudOffset.Value;
            cfgHudScale.SettingChanged += (o, e) => CinderwakeHeatHUD.Scale = cfgHudScale.Value;
            Instance = this;
            Log.LogInfo($"[Cinderwake] v{VERSION} starting. Game libs: {Application.version}");

            // One try per block: everything that can fail is isolated, so one error does not
            // cost the whole mod and the UI can show a specific message instead of a crash.
            Step("config", BindExtraConfig, important: false);
            // The folder holding the plugin DLL, used as the starting point for sounds and the
            // bundle search.
            var dir = Path.GetDirectoryName(Info.Location);
            Step("sounds", () => CinderwakeSounds.Init(Config, dir), important: false);
            // Null means no candidate file was found anywhere. That is fatal, because every later
            // stage needs assets from the bundle.
            var bundlePath = FindBundle(dir);
            if (bundlePath == null)
            {
                Fail("The file 'cinderwake' (asset bundle) is missing. It must be installed together with Cinderwake.dll, e.g. in: " + dir);
                return;
            }
            Log.LogInfo($"[Cinderwake] Asset bundle: {bundlePath}");
            // Unity returns null instead of throwing when the file cannot be read as a bundle, so
            // that case is checked explicitly.
            bundle = AssetBundle.LoadFromFile(bundlePath);
            if (bundle == null)
            {
                Fail("Could not open the asset bundle 'cinderwake'. Rebuild it with Unity 2021.3.33f1 (Cinderwake > Kur ve Bundle Olustur).");
                return;
            }
            modelPrefab = bundle.LoadAsset<GameObject>("mdlCinderwake");
            if (modelPrefab == null)
            {
                Fail("mdlCinderwake is missing from the asset bundle. Rebuild the bundle in Unity.");
                return;
            }
            // Runs before the body and display are built. Both attach Instantiate copies of
            // modelPrefab, which share its materials, so both get the converted shader.
            if (cfgHopooShader.Value) Step("materials", () => ConvertMaterials(modelPrefab), important: false);
            Step("portrait", () => {
                var p = bundle.LoadAsset<Texture2D>("texCinderwakeIcon");
                if (p != null) portrait = Sprite.Create(p, new Rect(0, 0, p.width, p.height), new Vector2(0.5f, 0.5f));
            }, important: false);
            Step("effects", CinderwakeContent.LoadEffects, important: false);

            // The body stage gates everything after it: skills, display and survivor all work on
            // bodyPrefab.
            if (!Step("body", CreateBody, important: true)) return;
            // Not gated. If skills fail, the survivor is still registered with whatever skill
            // slots the cloned Merc body already has.
            Step("skills", CreateSkills, important: true);
            // The fallback is a plain Merc display clone. It runs when CreateDisplay throws, or
            // when displayPrefab is still null afterwards. If CreateDisplay returns early because
            // there is no CharacterModel, displayPrefab is already set, so the fallback is
            // skipped.
            if (!Step("display", CreateDisplay, important: true) || displayPrefab == null)
                Step("display fallback", () => displayPrefab = PrefabAPI.InstantiateClone(
                    Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercDisplay.prefab").WaitForCompletion(),
                    "CinderwakeDisplay", false), important: true);
            // Without a registered SurvivorDef there is nothing to select, so text, skins and the
            // optional extras are skipped.
            if (!Step("survivor", CreateSurvivor, important: true)) return;
            Step("text", AddTokens, important: true);
            Step("mithrix dialogue", () => { CinderwakeMithrix.AddTokens(); CinderwakeMithrix.Init(); }, important: false);
            // Each root is filled in by AttachModel. After a display fallback, displayModelRoot is
            // null and only the body gets skins.
            Step("skins", () =>
            {
                CinderwakeSkins.CreateUnlockables(cfgUnlockAllSkins.Value);
                CinderwakeSkins.Apply(bodyModelRoot);
                if (displayModelRoot != null) CinderwakeSkins.Apply(displayModelRoot);
            }, important: false);
            Step("umbra", CreateUmbra, important: false);
            // Must follow CreateSkills, which builds the scepter skill defs this stage hands over.
            Step("ancient scepter", RegisterScepter, important: false);

            if (Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions"))
                Step("risk of options", () => CinderwakeOptions.Setup(this), important: false);

            // Fail messages and optional-stage errors both count here, so any recorded problem
            // flips the final log line.
            loadedOk = CinderwakeStatus.Errors.Count == 0;
            Log.LogInfo(loadedOk ? "[Cinderwake] Loaded." : "[Cinderwake] Loaded with errors (see above).");
        }

        // ---------------------------------------------------------------- find bundle

        private static string FindBundle(string dir)
        {
            // Both the bare name and a ".bundle" suffix are accepted, and the bare name is tried
            // first in each folder.
            var names = new[] { "cinderwake", "cinderwake.bundle" };
            // Allow one extra level of nesting, since users keep zipping the folder twice.
            var roots = new List<string> { dir };
            // The parent folder is added only when GetDirectoryName yields a non-empty path. A
            // drive root gives null, and any path exception just leaves the single root.
            try { var up = Path.GetDirectoryName(dir); if (!string.IsNullOrEmpty(up)) roots.Add(up); } catch { }
            foreach (var root in roots)
                foreach (var n in names)
                {
                    var p = Path.Combine(root, n);
                    if (File.Exists(p)) return p;
                }
            try
            {
                // Last resort: a recursive search of the whole plugins folder. The wildcard also
                // matches unrelated names, so each hit must match one of the two names exactly,
                // ignoring case. IO errors during the walk end the search with null.
                foreach (var f in Directory.GetFiles(Paths.PluginPath, "cinderwake*", SearchOption.AllDirectories))
                {
                    var fn = Path.GetFileName(f).ToLowerInvariant();
                    if (fn == "cinderwake" || fn == "cinderwake.bundle") return f;
                }
            }
            catch { }
            return null;
        }

        // ---------------------------------------------------------------- error plumbing

        private bool Step(string name, Action action, bool important)
        {
            // Returns true on success. Awake uses the result only for the body, display and
            // survivor stages.
            try { action(); return true; }
            catch (Exception e)
            {
                Log.LogError($"[Cinderwake] Setup step '{name}' failed: {e}");
                // Optional stages are tagged "(optional) ". The message keeps only the exception
                // type and message; the full stack trace goes to the log line above.
                CinderwakeStatus.Errors.Add((important ? "" : "(optional) ") + name + ": " + e.GetType().Name + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Used for fatal conditions that are checks rather than exceptions. It records the message
        /// verbatim and leaves the early return to the caller.
        /// </summary>
        private void Fail(string msg)
        {
            Log.LogError("[Cinderwake] " + msg);
            CinderwakeStatus.Errors.Add(msg);
        }

        // Only shown in the menus, never during a run.
        void OnGUI()
        {
            // Run.instance is non-null only inside a run, so neither the notice nor the error box
            // ever covers gameplay.
            if (Run.instance != null) return; // stay out of the way mid-run
            if (CinderwakeStatus.Errors.Count == 0)
            {
                // A short-lived "loaded" notice so you can see the mod ran at all.
                if (Time.realtimeSinceStartup > 120f) return;
                GUI.color = new Color(0.6f, 0.9f, 1f);
                GUI.Label(new Rect(12, 8, 600, 24), "Cinderwake v" + VERSION + " loaded.");
                return;
            }
            var sb = new StringBuilder();
            sb.Append("<b>Cinderwake v" + VERSION + " could not fully load:</b>\n");
            // At most the first five errors are listed, and each is cut to 260 characters plus
            // "..." so a long exception message cannot fill the screen.
            for (int i = 0; i < CinderwakeStatus.Errors.Count && i < 5; i++)
            {
                var e = CinderwakeStatus.Errors[i];
                sb.Append("- ").Append(e.Length > 260 ? e.Substring(0, 260) + "..." : e).Append("\n");
            }
            sb.Append("Full details: BepInEx/LogOutput.log (lines with [Cinderwake])");
            var st = new GUIStyle(GUI.skin.box) { alignment = TextAnchor.UpperLeft, wordWrap = true, richText = true, fontSize = 14 };
            st.normal.textColor = new Color(1f, 0.85f, 0.8f);
            GUI.color = Color.white;
            GUI.backgroundColor = new Color(0.5f, 0.05f, 0.05f, 0.95f);
            // The box height grows by 40 px per listed error on a 40 px base, so two errors give
            // 120 px and five or more give 240 px. The width is capped at 900 px and kept 12 px
            // from each screen edge.
            GUI.Box(new Rect(12, 8, Mathf.Min(900, Screen.width - 24), 40 + 40f * Mathf.Min(5, CinderwakeStatus.Errors.Count)), sb.ToString(), st);
        }

        // ---------------------------------------------------------------- character

        private void CreateBody()
        {
            // WaitForCompletion blocks until the addressable loads, so the clone can be made
            // synchronously inside Awake.
            var merc = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercBody.prefab").WaitForCompletion();
            // Cloned with network registration enabled, because the body must exist for every
            // client. The display clone below is not registered.
            bodyPrefab = PrefabAPI.InstantiateClone(merc, "CinderwakeBody", true);

            var body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "CINDERWAKE_NAME";
            body.subtitleNameToken = "CINDERWAKE_SUBTITLE";
            body.bodyColor = BodyColor;
            body.baseMaxHealth = cfgHealth.Value;
            // Per-level gains are fixed fractions of the configured base: the default 100 health
            // adds 30 per level, and 12 damage adds 2.4.
            body.levelMaxHealth = cfgHealth.Value * 0.3f;
            body.baseRegen = 1.0f;
            body.baseDamage = cfgDamage.Value;
            body.levelDamage = cfgDamage.Value * 0.2f;
            body.baseArmor = cfgArmor.Value;
            body.baseMoveSpeed = cfgSpeed.Value;   // most survivors have 7
            body.sprintingSpeedMultiplier = cfgSprint.Value; // most survivors have 1.45
            body.baseJumpCount = 2;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // Heat, its HUD bar and the anchor behaviour live on the body root, so each spawned
            // instance gets its own copies.
            bodyPrefab.AddComponent<CinderwakeHeat>();
            bodyPrefab.AddComponent<CinderwakeHeatHUD>();
            bodyPrefab.AddComponent<CinderwakeAnchor>();

            var icon = bundle.LoadAsset<Texture>("texCinderwakeIcon");
            if (icon != null) body.portraitIcon = icon;

            var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The Merc's model transform on the clone. The new model is parented here so it
            // inherits the Merc's animator-driven hierarchy and model locator.
            var mercModelRoot = modelLocator.modelTransform;
            if (cfgDumpHierarchy.Value) DumpHierarchy(mercModelRoot);

            AttachModel(mercModelRoot, bodyPrefab.transform, driveAnimations: true);
        }

        private void CreateDisplay()
        {
            // Display prefabs are only used in character select, so no network registration is
            // needed.
            var merc = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercDisplay.prefab").WaitForCompletion();
            displayPrefab = PrefabAPI.InstantiateClone(merc, "CinderwakeDisplay", false);
            var model = displayPrefab.GetComponentInChildren<CharacterModel>();
            // Without a CharacterModel there is no place to attach the model. The method returns
            // with displayPrefab already set, so the plain Merc display is what gets shown.
            if (model == null) { Log.LogWarning("[Cinderwake] Display prefab has no CharacterModel."); return; }
            AttachModel(model.transform, displayPrefab.transform, driveAnimations: false);
        }

        /// <summary>
        /// Used for both the in-game body (driveAnimations true) and the menu display (false).
        /// Everything gated on driveAnimations applies only to the body. Unconditionally, it hides
        /// the Merc's own renderers, removes its skin controller and points its CharacterModel at
        /// the new meshes.
        /// </summary>
        private void AttachModel(Transform mercModelRoot, Transform rootForRotation, bool driveAnimations)
        {
            var model = Instantiate(modelPrefab, mercModelRoot);
            model.name = "mdlCinderwake";
            // Remembered so the skins can be applied to it later.
            if (driveAnimations) bodyModelRoot = mercModelRoot; else displayModelRoot = mercModelRoot;

            // Hide leftover placeholder mesh children left in the imported model.
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("SK_")) t.gameObject.SetActive(false);

            // Size relative to this skeleton's own scale so a scaled display merc
            // does not get its own scale multiplied twice.
            float sy = Mathf.Max(0.0001f, mercModelRoot.lossyScale.y);
            // Dividing by the parent's world scale keeps the model's world size at BaseScale times
            // Scale. With Scale 1 under a display root of lossy scale 0.8, the local scale is
            // 1.5625 and the world size is 1.25. The 0.0001 floor prevents division by zero.
            model.transform.localScale = Vector3.one * (BaseScale * cfgScale.Value / sy);
            // World rotation is copied from the prefab root rather than the model root, so
            // whatever local rotation the Merc's model root carries does not tilt the imported
            // model.
            model.transform.rotation = rootForRotation.rotation;
            // YOffset is also divided by the parent scale, so the configured value stays in world
            // meters.
            model.transform.localPosition = new Vector3(0f, cfgYOffset.Value / sy, 0f);

            model.AddComponent<CinderwakeFootsteps>();
            if (!driveAnimations && cfgCssIntro.Value) model.AddComponent<CinderwakeDisplayIntro>();

            // Item displays (pauldrons, hat, lanterns...) snap to this model's own bones,
            // instead of floating at the base merc's bones.
            if (driveAnimations && cfgRetargetItems.Value)
            {
                var cl = mercModelRoot.GetComponent<ChildLocator>();
                if (cl != null)
                {
                    // A failed retarget is caught here, so item displays fall back to the Merc
                    // anchors without failing the body stage.
                    try { RetargetChildLocator(cl, mercModelRoot, model.transform); }
                    catch (Exception e)
                    {
                        Log.LogWarning("[Cinderwake] Item display retarget failed, using base positions: " + e.Message);
                    }
                }
            }

            if (driveAnimations)
            {
                model.AddComponent<CinderwakeAnimDriver>();

                // Attach points, and a trail with embers on the whip tip bone.
                var bones = model.AddComponent<CinderwakeBones>();
                // Bones are found by exact name anywhere under the model. Any bone not found
                // leaves its field null.
                bones.handL = FindDeep(model.transform, "Hand.L");
                bones.handR = FindDeep(model.transform, "Hand.R");
                bones.whipTip = FindDeep(model.transform, "Whip.8");
                bones.chest = FindDeep(model.transform, "Chest");
                bones.head = FindDeep(model.transform, "Head");
                if (bones.whipTip != null)
                {
                    CinderwakeContent.AddTrail(bones.whipTip, 0.14f, 0.14f);
                    CinderwakeVFX.Embers(bones.whipTip, 0f, 0.22f, 0.45f, CinderwakeContent.Cyan, 2.5f, 0.05f, 1.5f);
                }
                else Log.LogWarning("[Cinderwake] Whip tip bone (Whip.8) not found, no whip trail.");
            }

            // The merc's ModelSkinController would try to change this placeholder material.
            var skinController = mercModelRoot.GetComponent<ModelSkinController>();
            // DestroyImmediate removes the component at once; a deferred Destroy would leave it in
            // place for the skin stage later in this same setup.
            if (skinController != null) UnityEngine.Object.DestroyImmediate(skinController);

            // Every renderer under the Merc root outside the new model is disabled, except
            // particle, trail and line renderers, so the Merc's effects keep showing while its
            // meshes do not.
            foreach (var r in mercModelRoot.GetComponentsInChildren<Renderer>(true))
                if (!r.transform.IsChildOf(model.transform) && !(r is ParticleSystemRenderer) && !(r is TrailRenderer) && !(r is LineRenderer))
                    r.enabled = false;

            var charModel = mercModelRoot.GetComponent<CharacterModel>();
            // Only skinned meshes are collected. Static mesh renderers in the imported model are
            // not registered with the CharacterModel.
            var renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            if (charModel != null)
            {
                var infos = new CharacterModel.RendererInfo[renderers.Length];
                for (int i = 0; i < renderers.Length; i++)
                {
                    // A renderer counts as emissive when its material name contains "Emissive" or
                    // its own name contains "Blade". Those cast no shadows.
                    bool emissive = (renderers[i].sharedMaterial != null && renderers[i].sharedMaterial.name.Contains("Emissive"))
                                    || renderers[i].name.Contains("Blade");
                    infos[i] = new CharacterModel.RendererInfo
                    {
                        renderer = renderers[i],
                        defaultMaterial = renderers[i].sharedMaterial,
                        defaultShadowCastingMode = emissive ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false
                    };
                }
                // This replaces the Merc's list entirely, so the CharacterModel only manages
                // materials and overlays for the new meshes.
                charModel.baseRendererInfos = infos;
            }
            Log.LogInfo("[Cinderwake] Model attached under " + mercModelRoot.name + ", renderers: " + renderers.Length);
        }

        // ---------------------------------------------------------------- skills

        private void CreateSkills()
        {
            // The Heat buff stacks, so a stack count can hold a Heat value. The Wildfire buff
            // below is a plain on/off flag and uses the same icon.
            var heat = ScriptableObject.CreateInstance<BuffDef>();
            heat.name = "bdCinderwakeHeat";
            heat.buffColor = BodyColor;
            heat.canStack = true;
            heat.isDebuff = false;
            heat.iconSprite = LoadSprite("texBuffHeat");
            ContentAddition.AddBuffDef(heat);
            CinderwakeContent.heatBuff = heat;

            var wildfire = ScriptableObject.CreateInstance<BuffDef>();
            wildfire.name = "bdCinderwakeWildfire";
            wildfire.buffColor = new Color(0.85f, 0.97f, 1f);
            wildfire.canStack = false;
            wildfire.isDebuff = false;
            wildfire.iconSprite = LoadSprite("texBuffHeat");
            ContentAddition.AddBuffDef(wildfire);
            CinderwakeContent.wildfireBuff = wildfire;

            // Every skill state class, the two scepter ones included, is registered with the
            // content system so the game's entity state catalog can resolve it from a SkillDef.
            ContentAddition.AddEntityState<FlickerStrikes>(out _);
            ContentAddition.AddEntityState<WispBolts>(out _);
            ContentAddition.AddEntityState<CometDive>(out _);
            ContentAddition.AddEntityState<EmberGrapple>(out _);
            ContentAddition.AddEntityState<FlameWake>(out _);
            ContentAddition.AddEntityState<EmberAnchor>(out _);
            ContentAddition.AddEntityState<SupernovaRun>(out _);
            ContentAddition.AddEntityState<Wildfire>(out _);
            ContentAddition.AddEntityState<CollapsarRun>(out _);
            ContentAddition.AddEntityState<Inferno>(out _);

            var locator = bodyPrefab.GetComponent<SkillLocator>();
            // Only the token names are set here. AddTokens supplies the text later, under these
            // exact keys.
            locator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "CINDERWAKE_PASSIVE_NAME",
                skillDescriptionToken = "CINDERWAKE_PASSIVE_DESC",
                icon = LoadSprite("texIconPassive")
            };

            // In each slot, the first skill def passed becomes variant 0, the default loadout
            // choice, and the second becomes variant 1.
            SetFamily(locator.primary, "Primary",
                MakeSkill("CinderwakeFlickerStrikes", "CINDERWAKE_PRIMARY", typeof(FlickerStrikes), "Weapon", 0f, 1, "texIconPrimary",
                    InterruptPriority.Any, false, false, "KEYWORD_AGILE", "CINDERWAKE_KEYWORD_HEAT"),
                MakeSkill("CinderwakeWispBolts", "CINDERWAKE_PRIMARY_ALT", typeof(WispBolts), "Weapon", 0f, 1, "texIconPrimaryAlt",
                    InterruptPriority.Any, false, false, "KEYWORD_AGILE", "CINDERWAKE_KEYWORD_HEAT"));
            SetFamily(locator.secondary, "Secondary",
                MakeSkill("CinderwakeCometDive", "CINDERWAKE_SECONDARY", typeof(CometDive), "Body", bCometCd.Value, 1, "texIconSecondary",
                    InterruptPriority.Skill, false, true, "KEYWORD_AGILE"),
                MakeSkill("CinderwakeEmberGrapple", "CINDERWAKE_SECONDARY_ALT", typeof(EmberGrapple), "Body", bGrappleCd.Value, 1, "texIconSecondaryAlt",
                    InterruptPriority.Skill, false, true, "KEYWORD_AGILE"));
            SetFamily(locator.utility, "Utility",
                MakeSkill("CinderwakeFlameWake", "CINDERWAKE_UTILITY", typeof(FlameWake), "Body", bWakeCd.Value, 2, "texIconUtility",
                    InterruptPriority.PrioritySkill, false, false, "KEYWORD_AGILE", "KEYWORD_IGNITE"),
                MakeSkill("CinderwakeEmberAnchor", "CINDERWAKE_UTILITY_ALT", typeof(EmberAnchor), "Body", bAnchorCd.Value, 1, "texIconUtilityAlt",
                    InterruptPriority.PrioritySkill, false, true, "KEYWORD_IGNITE"));
            SetFamily(locator.special, "Special",
                MakeSkill("CinderwakeSupernovaRun", "CINDERWAKE_SPECIAL", typeof(SupernovaRun), "Body", bNovaCd.Value, 1, "texIconSpecial",
                    InterruptPriority.Death, false, true, "CINDERWAKE_KEYWORD_HEAT", "KEYWORD_IGNITE"),
                MakeSkill("CinderwakeWildfire", "CINDERWAKE_SPECIAL_ALT", typeof(Wildfire), "Body", bWildCd.Value, 1, "texIconSpecialAlt",
                    InterruptPriority.PrioritySkill, false, true, "CINDERWAKE_KEYWORD_HEAT", "KEYWORD_IGNITE"));

            // Built with the same cooldown entries as the regular specials they replace. Their
            // order matches variants 0 and 1 of the special family, which RegisterScepter relies
            // on.
            scepterNova = MakeSkill("CinderwakeCollapsarRun", "CINDERWAKE_SPECIAL_SCEPTER", typeof(CollapsarRun), "Body", bNovaCd.Value, 1, "texIconSpecialScepter",
                InterruptPriority.Death, false, true, "CINDERWAKE_KEYWORD_HEAT", "KEYWORD_IGNITE");
            scepterWild = MakeSkill("CinderwakeInferno", "CINDERWAKE_SPECIAL_ALT_SCEPTER", typeof(Inferno), "Body", bWildCd.Value, 1, "texIconSpecialAltScepter",
                InterruptPriority.PrioritySkill, false, true, "CINDERWAKE_KEYWORD_HEAT", "KEYWORD_IGNITE");
        }

        /// <summary>
        /// Token is a prefix: "CINDERWAKE_PRIMARY" becomes CINDERWAKE_PRIMARY_NAME and
        /// CINDERWAKE_PRIMARY_DESC, the keys that AddTokens fills.
        /// </summary>
        private SkillDef MakeSkill(string name, string token, Type state, string machine, float cooldown, int stocks, string icon,
            InterruptPriority priority, bool cancelSprint, bool mustKeyPress, params string[] keywords)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = name;
            def.skillName = name;
            def.skillNameToken = token + "_NAME";
            def.skillDescriptionToken = token + "_DESC";
            def.icon = LoadSprite(icon);
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.interruptPriority = priority;
            def.baseRechargeInterval = cooldown;
            def.baseMaxStock = stocks;
            // One charge returns per cooldown interval. Flame Wake, built with 2 stocks, therefore
            // recovers its charges one at a time.
            def.rechargeStock = 1;
            def.requiredStock = 1;
            // A skill with no cooldown consumes no stock, so the primaries can be used on every
            // press without ever running dry.
            def.stockToConsume = cooldown > 0f ? 1 : 0;
            def.beginSkillCooldownOnSkillEnd = false;
            def.canceledFromSprinting = false;
            def.cancelSprintingOnActivation = cancelSprint;
            // Equipping the skill in a loadout starts it with all charges filled.
            def.fullRestockOnAssign = true;
            def.isCombatSkill = true;
            def.mustKeyPress = mustKeyPress;
            def.resetCooldownTimerOnUse = false;
            def.dontAllowPastMaxStocks = false;
            def.keywordTokens = keywords;
            ContentAddition.AddSkillDef(def);
            return def;
        }

        /// <summary>
        /// Builds one SkillFamily from the given defs in order, registers it, and writes it into
        /// the slot. A null slot is skipped with a warning, leaving that slot as the Merc clone had
        /// it.
        /// </summary>
        private void SetFamily(GenericSkill slot, string slotName, params SkillDef[] defs)
        {
            if (slot == null) { Log.LogWarning("[Cinderwake] Missing skill slot: " + slotName); return; }
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = "CinderwakeBody" + slotName + "Family";
            var variants = new SkillFamily.Variant[defs.Length];
            for (int i = 0; i < defs.Length; i++)
            {
                variants[i] = new SkillFamily.Variant
                {
                    skillDef = defs[i],
                    viewableNode = new ViewablesCatalog.Node(defs[i].skillNameToken, false, null)
                };
            }
            family.variants = variants;
            ContentAddition.AddSkillFamily(family);

            // The family is written through reflection into the slot's backing field, so it
            // applies on the prefab before any instance exists. If the field is missing, only an
            // error is logged and the slot keeps its previous family.
            var field = typeof(GenericSkill).GetField("_skillFamily",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null) { field.SetValue(slot, family); return; }
            Log.LogError("[Cinderwake] GenericSkill._skillFamily field not found.");
        }

        /// <summary>
        /// Tries a Sprite asset first, then a Texture2D wrapped into a full-size sprite with a
        /// centred pivot. Returns null with a warning when neither exists, so a missing icon never
        /// throws.
        /// </summary>
        private Sprite LoadSprite(string name)
        {
            var sprite = bundle.LoadAsset<Sprite>(name);
            if (sprite != null) return sprite;
            var tex = bundle.LoadAsset<Texture2D>(name);
            if (tex != null) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            Log.LogWarning("[Cinderwake] Icon not found: " + name);
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search by exact, case-sensitive name, with the starting transform
        /// included. With duplicate names, the first one reached in child order wins.
        /// </summary>
        internal static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                var found = FindDeep(c, name);
                if (found != null) return found;
            }
            return null;
        }

        // ---------------------------------------------------------------- config

        private void BindExtraConfig()
        {
            cfgCssIntro = Config.Bind("Visuals", "CharacterSelectIntro", true,
                "Play a short flame flourish when Cinderwake is picked in character select.");
            cfgRetargetItems = Config.Bind("Visuals", "ItemDisplaysOnModel", true,
                "Attach item displays to Cinderwake's own skeleton. Requires a restart.");
            cfgUnlockAllSkins = Config.Bind("Skins", "UnlockAllSkins", false,
                "Make every Cinderwake skin available without its achievement. Requires a restart.");

            cfgHealth = Config.Bind("Stats", "BaseHealth", 100f, "Base max health (+30% per level). Requires a restart.");
            cfgDamage = Config.Bind("Stats", "BaseDamage", 12f, "Base damage (+20% per level). Requires a restart.");
            cfgSpeed = Config.Bind("Stats", "BaseMoveSpeed", 8.5f, "Base movement speed (most survivors have 7). Requires a restart.");
            // Old configs still carry the previous default.
            if (Mathf.Abs(cfgSpeed.Value - 7.5f) < 0.001f) cfgSpeed.Value = 8.5f;
            cfgSprint = Config.Bind("Stats", "SprintMultiplier", 1.55f, "Sprint speed multiplier (most survivors have 1.45). Requires a restart.");
            cfgArmor = Config.Bind("Stats", "BaseArmor", 0f, "Base armor. Requires a restart.");

            bFlicker = B("FlickerStrikesDamage", 1.9f, "Flicker Strikes damage coefficient.");
            bFlickerFin = B("FlickerStrikesFinisherDamage", 2.4f, "Damage coefficient of every third Flicker Strike.");
            bWisp = B("WispBoltsDamage", 1.25f, "Wisp Bolts damage coefficient.");
            bComet = B("CometDiveDamage", 5f, "Comet Dive explosion damage coefficient.");
            bCometCd = B("CometDiveCooldown", 5f, "Comet Dive cooldown (seconds).");
            bGrapple = B("EmberGrappleDamage", 4f, "Ember Grapple slam damage coefficient.");
            bGrappleCd = B("EmberGrappleCooldown", 6f, "Ember Grapple cooldown (seconds).");
            bWake = B("FlameWakeDamage", 3f, "Flame Wake dash damage coefficient.");
            bWakeCd = B("FlameWakeCooldown", 4f, "Flame Wake cooldown (seconds).");
            bAnchor = B("EmberAnchorDamage", 4f, "Ember Anchor explosion damage coefficient.");
            bAnchorCd = B("EmberAnchorCooldown", 7f, "Ember Anchor cooldown (seconds).");
            bNovaContact = B("SupernovaContactDamage", 3f, "Supernova Run contact damage coefficient.");
            bNovaMin = B("SupernovaMinExplosion", 6f, "Supernova Run final explosion at 0 Heat.");
            bNovaMax = B("SupernovaMaxExplosion", 15f, "Supernova Run final explosion at 100 Heat.");
            bNovaCd = B("SupernovaCooldown", 12f, "Supernova Run cooldown (seconds).");
            bWildDur = B("WildfireDuration", 8f, "Wildfire duration (seconds).");
            bWildCd = B("WildfireCooldown", 16f, "Wildfire cooldown (seconds).");

            // Heat settings go straight into static fields on CinderwakeHeat, at startup and on
            // every later change.
            BindHeat("GainSprint", 9f, "Heat gained per second while sprinting.", v => CinderwakeHeat.GainSprint = v);
            BindHeat("GainMove", 4f, "Heat gained per second while moving without sprinting.", v => CinderwakeHeat.GainMove = v);
            BindHeat("GainAirborne", 2.5f, "Extra Heat per second while airborne.", v => CinderwakeHeat.GainAir = v);
            BindHeat("DecayDelay", 0.5f, "Seconds standing still before Heat starts to fade.", v => CinderwakeHeat.DecayDelay = v);
            BindHeat("DecayRate", 55f, "Heat lost per second while standing still.", v => CinderwakeHeat.DecayRate = v);
            BindHeat("SkillHeatMultiplier", 0.6f, "Multiplier for Heat granted by skills (strikes, dives, grapples...).", v => CinderwakeHeat.SkillHeatMult = v);
            // The config value is a percent and is stored as a fraction: the default 2 becomes
            // 0.02 of max health per second.
            BindHeat("MendStolenHeart", 2f, "Percent of max health healed per second during Stolen Heart.", v => CinderwakeHeat.MendStolenHeart = v / 100f);

            // Pushes the current values into Tuning once, then again on every change. Cooldown
            // entries are not in the list because they only matter when the skill defs are built.
            ApplyTuning();
            foreach (var entry in new[] { bFlicker, bFlickerFin, bWisp, bComet, bGrapple, bWake, bAnchor, bNovaContact, bNovaMin, bNovaMax, bWildDur })
                entry.SettingChanged += (o, e) => ApplyTuning();
        }

        private void BindHeat(string key, float def, string desc, Action<float> apply)
        {
            // The suffix is appended to each Heat entry's description text.
            var entry = Config.Bind("Heat", key, def, desc + " Applies immediately.");
            apply(entry.Value);
            entry.SettingChanged += (o, e) => apply(entry.Value);
        }

        /// <summary>
        /// Binds one entry in the "Balance" section with the shared note about which values apply
        /// live.
        /// </summary>
        private ConfigEntry<float> B(string key, float def, string desc) =>
            Config.Bind("Balance", key, def, desc + " Damage values apply immediately; cooldowns and skill descriptions update after a restart.");

        private void ApplyTuning()
        {
            // Tuning's static fields are what the skill states read, so changed damage takes
            // effect on the next hit without rebuilding any skill def.
            Tuning.FlickerDamage = bFlicker.Value;
            Tuning.FlickerFinisherDamage = bFlickerFin.Value;
            Tuning.WispDamage = bWisp.Value;
            Tuning.CometDamage = bComet.Value;
            Tuning.GrappleDamage = bGrapple.Value;
            Tuning.WakeDamage = bWake.Value;
            Tuning.AnchorDamage = bAnchor.Value;
            Tuning.NovaContactDamage = bNovaContact.Value;
            Tuning.NovaMinExplosion = bNovaMin.Value;
            Tuning.NovaMaxExplosion = bNovaMax.Value;
            Tuning.WildfireDuration = bWildDur.Value;
        }

        // Map a Blender bone (or loose part object) onto the model under OUR OWN root.
        // For item display locators we redirect instead of copying LocalPositionRotation:
        // the base merc skeleton is always scaled to 1, while our skeleton carries the
        // Blender scale, so a copied local position becomes scale dependent and the item
        // slides along the model as the limbs animate. Parenting the display transform
        // under our bone makes it follow the bone in full, scale included.
        private void RetargetChildLocator(ChildLocator cl, Transform mercRoot, Transform ourRoot)
        {
            // The array is edited and then written back below, so the locator's entries end up
            // pointing at new anchors in the new skeleton.
            var pairs = pairsField != null ? pairsField.GetValue(cl) as ChildLocator.NameTransformPair[] : null;
            if (pairs == null) { Log.LogWarning("[Cinderwake] ChildLocator pairs not found; items use the base positions."); return; }
            var map = new StringBuilder("[Cinderwake] Item display anchors: ");
            int mapped = 0;
            // mercRoot is scaled by this, so anchors under it must be divided by it.
            float baseScale = BaseScale * cfgScale.Value;
            for (int i = 0; i < pairs.Length; i++)
            {
                var pair = pairs[i];
                // Entries with no transform or no name are left pointing at their Merc bones, as
                // are names that MapBone or FindDeep cannot resolve.
                if (pair.transform == null || string.IsNullOrEmpty(pair.name)) continue;
                var bone = MapBone(pair.name);
                if (bone == null) continue;
                var target = FindDeep(ourRoot, bone);
                if (target == null) continue;

                // A new anchor transform under our bone, keeping the base locator's
                // world rotation relative to the model root.
                var anchor = new GameObject("CW_Anchor_" + pair.name).transform;
                anchor.SetParent(target, false);
                // The locator's rotation relative to the Merc root is re-expressed relative to the
                // new root, so an item keeps its orientation to the body as a whole.
                anchor.rotation = ourRoot.rotation *
                    (Quaternion.Inverse(mercRoot.rotation) * pair.transform.rotation);
                // The scale is undone by our skeleton's scale, otherwise the item
                // would be scaled twice.
                var s = pair.transform.lossyScale;
                var p = target.lossyScale;
                // Dividing by the bone's world scale and multiplying by the built-in factor gives
                // the anchor a world scale of roughly the Merc locator's scale times BaseScale
                // times Scale. With s 1, p 1.25 and Scale 1, the local scale is 0.8 × 1.25 = 1.0
                // and the world scale is 1.25.
                anchor.localScale = new Vector3(Safe(s.x, p.x), Safe(s.y, p.y), Safe(s.z, p.z)) * baseScale;
                // NameTransformPair is a struct, so the modified copy must be stored back into the
                // array slot.
                pair.transform = anchor;
                pairs[i] = pair;
                mapped++;
                map.Append(pair.name).Append("->").Append(bone).Append("  ");
            }
            pairsField.SetValue(cl, pairs);
            Log.LogInfo(map.Append("(").Append(mapped).Append(" mapped)").ToString());
        }

        /// <summary>
        /// A near-zero divisor gives 1 instead of a huge or infinite scale factor.
        /// </summary>
        private static float Safe(float a, float b) => Mathf.Abs(b) < 1e-5f ? 1f : a / b;

        /// <summary>
        /// Maps a locator name to a bone name in the new skeleton by keyword. Central parts are
        /// checked first, then any weapon name maps to the right hand. Limbs need a detected side.
        /// "HandL" becomes "handl" with a capital-L tail, so it maps to "Hand.L"; "UpperArmR" maps
        /// to "UpperArm.R"; a name with no side and no central keyword returns null.
        /// </summary>
        private static string MapBone(string name)
        {
            var n = name.ToLowerInvariant();
            string side = null;
            // The tail is read from the original-case name, so only a capital L or R counts here.
            // Lowercase side markers are caught by the ".l"/"_l" suffix checks. The caller has
            // already ruled out an empty name.
            char tail = name[name.Length - 1];
            if (tail == 'L' || n.EndsWith(".l") || n.EndsWith("_l") || n.Contains("left")) side = "L";
            else if (tail == 'R' || n.EndsWith(".r") || n.EndsWith("_r") || n.Contains("right")) side = "R";

            if (n.Contains("head")) return "Head";
            if (n.Contains("neck")) return "Neck";
            if (n.Contains("chest")) return "Chest";
            if (n.Contains("stomach") || n.Contains("spine") || n.Contains("belly")) return "Spine";
            if (n.Contains("pelvis") || n == "hip" || n == "hips") return "Hips";
            if (n.Contains("sword") || n.Contains("weapon") || n.Contains("blade")) return "Hand.R";
            if (side == null) return null;
            if (n.Contains("shoulder") || n.Contains("clavicle")) return "Shoulder." + side;
            if (n.Contains("upperarm")) return "UpperArm." + side;
            if (n.Contains("lowerarm") || n.Contains("forearm") || n.Contains("elbow")) return "LowerArm." + side;
            if (n.Contains("hand")) return "Hand." + side;
            if (n.Contains("thigh") || n.Contains("upperleg")) return "UpperLeg." + side;
            if (n.Contains("calf") || n.Contains("shin") || n.Contains("lowerleg") || n.Contains("knee")) return "LowerLeg." + side;
            if (n.Contains("foot")) return "Foot." + side;
            if (n.Contains("toe")) return "Toes." + side;
            return null;
        }

        private void CreateUmbra()
        {
            // Clones the Merc's monster master and points it at this body, so the body can also be
            // spawned as an enemy. It stops quietly if TryLoad yields null.
            var origMaster = CinderwakeContent.TryLoad<GameObject>("RoR2/Base/Merc/MercMonsterMaster.prefab");
            if (origMaster == null) return;
            var master = PrefabAPI.InstantiateClone(origMaster, "CinderwakeMonsterMaster", true);
            var cm = master.GetComponent<CharacterMaster>();
            if (cm != null) cm.bodyPrefab = bodyPrefab;
            ContentAddition.AddMaster(master);
        }

        // ---------------------------------------------------------------- ancient scepter

        private void RegisterScepter()
        {
            // This stage is a no-op unless the Ancient Scepter plugin is loaded.
            if (!Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter")) return;
            // Looked up by reflection, so there is no compile-time reference to Ancient Scepter.
            try
            {
                Type itemType = null;
                // The first loaded assembly that defines the type by its full name is used.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    itemType = asm.GetType("AncientScepter.AncientScepterItem", false);
                    if (itemType != null) break;
                }
                if (itemType == null) { Log.LogWarning("[Cinderwake] Ancient Scepter found but its API type was not."); return; }

                var staticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                object instance = null;
                // The singleton is read from a static "instance" property, falling back to a
                // static field of the same name.
                var prop = itemType.GetProperty("instance", staticFlags);
                if (prop != null) instance = prop.GetValue(null);
                if (instance == null)
                {
                    var field = itemType.GetField("instance", staticFlags);
                    if (field != null) instance = field.GetValue(null);
                }

                MethodInfo register = null;
                foreach (var m in itemType.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (m.Name != "RegisterScepterSkill") continue;
                    var ps = m.GetParameters();
                    // The overload is chosen by shape: four parameters with a string second. The
                    // call below passes the skill def, the body prefab name, the slot and the
                    // variant index.
                    if (ps.Length == 4 && ps[1].ParameterType == typeof(string)) { register = m; break; }
                }
                if (instance == null || register == null)
                {
                    Log.LogWarning("[Cinderwake] Ancient Scepter API not recognised; no scepter upgrades.");
                    return;
                }
                // Variant index 0 upgrades Supernova Run and 1 upgrades Wildfire, matching their
                // order in the special family.
                register.Invoke(instance, new object[] { scepterNova, bodyPrefab.name, SkillSlot.Special, 0 });
                register.Invoke(instance, new object[] { scepterWild, bodyPrefab.name, SkillSlot.Special, 1 });
                Log.LogInfo("[Cinderwake] Ancient Scepter upgrades registered.");
            }
            catch (Exception e)
            {
                Log.LogWarning("[Cinderwake] Ancient Scepter registration failed: " + e.Message);
            }
        }

        // ---------------------------------------------------------------- survivor

        private void CreateSurvivor()
        {
            var def = ScriptableObject.CreateInstance<SurvivorDef>();
            // cachedName and the display name token both resolve to the plugin's NAME constant.
            def.cachedName = NAME;
            def.bodyPrefab = bodyPrefab;
            def.displayPrefab = displayPrefab;
            def.primaryColor = BodyColor;
            def.displayNameToken = "CINDERWAKE_NAME";
            def.descriptionToken = "CINDERWAKE_DESCRIPTION";
            def.outroFlavorToken = "CINDERWAKE_OUTRO";
            def.mainEndingEscapeFailureFlavorToken = "CINDERWAKE_FAIL";
            def.desiredSortPosition = 100f;

            // Registers the body prefab together with the survivor entry that points at it.
            ContentAddition.AddBody(bodyPrefab);
            ContentAddition.AddSurvivorDef(def);
        }

        private void AddTokens()
        {
            // Formats a coefficient as a whole percent: 1.9 becomes "190%". Descriptions are built
            // from config values once at startup, so edited balance values show in text only after
            // a restart.
            string Pct(ConfigEntry<float> e) => (e.Value * 100f).ToString("0") + "%";

            Add("CINDERWAKE_NAME", NAME);
            Add("CINDERWAKE_SUBTITLE", "Last of the Flamekeepers");
            Add("CINDERWAKE_DESCRIPTION",
                "Cinderwake is the last of the Flamekeepers, slowly being consumed by the fire that killed his world, Vestra III. He burns brighter the faster he moves, lashing enemies with a whip of cold blue fire." +
                "<color=#CCD3E0>\n\n< ! > Never stop moving. Heat builds slowly while you sprint and fly, and the Flame eats it quickly when you stand still." +
                "\n\n< ! > Above 50 Heat your attacks set enemies on fire." +
                "\n\n< ! > Comet Dive and Ember Grapple refresh your jumps when they hit an enemy. Chain them to stay in the air." +
                "\n\n< ! > Flame Wake dashes where you look, even straight up. Use it to reach high ground or cancel a dive." +
                "\n\n< ! > Spend Supernova Run at full Heat: the final explosion scales with the Heat you consumed.</color>");
            Add("CINDERWAKE_OUTRO", "..and so he left, still carrying the fire that ended Vestra III.");
            Add("CINDERWAKE_FAIL", "..and so the Flame finished what it started.");
            Add("CINDERWAKE_LORE",
                "<style=cMono>// Journal fragments, recovered from a scorched pod. Author unknown. //</style>" +
                "\n\nMy family kept the Blue Flame of Vestra III for nine generations. We tended it, we sang to it, we never touched it. Nobody ever told us why. Only that it must never leave the shrine." +
                "\n\nIlya is getting worse. The healers have nothing left. But the old texts say the Flame can mend anything it touches. Anything. I am the Keeper's son. If anyone has the right, it is me." +
                "\n\n<style=cMono>[ ... ]</style>" +
                "\n\nI took it tonight. It was so light in my hands. Ilya's fever broke within the hour." +
                "\n\n<style=cMono>[ ... ]</style>" +
                "\n\nThe lamps in the valley went out first. Then the rivers stopped. People sat down in the streets and did not get up. It was never a relic. It was the heart of this world, and every living thing here was drinking from it. And I carried it out of the shrine like a cup of water." +
                "\n\nI tried to put it back. It would not go back. It only wants me now." +
                "\n\n<style=cMono>[ ... ]</style>" +
                "\n\nIlya too. Everyone. I am the only warm thing left on this planet." +
                "\n\n<style=cMono>[ ... ]</style>" +
                "\n\nIt burns less when I run. When I stop, it eats. My hands are not my hands anymore. Yesterday I could not remember the color of her eyes. Today I could not remember her name, and then I did, and I wished I hadn't." +
                "\n\nIf I keep moving, maybe there is still enough of me left to find somewhere it can be put back." +
                "\n\nIf I stop, there will be nothing left but the Flame.");

            Add("CINDERWAKE_SKIN_DEFAULT_NAME", "Default");
            Add("CINDERWAKE_SKIN_KEEPER_NAME", "Keeper's Vestments");
            Add("CINDERWAKE_SKIN_WAYFARER_NAME", "Wayfarer");
            Add("CINDERWAKE_SKIN_ILYA_NAME", "Ilya's Keepsake");
            Add("CINDERWAKE_SKIN_CONSUMED_NAME", "Consumed");
            Add("CINDERWAKE_SKIN_HEART_NAME", "Heart of the World");
            Ach("CinderwakeKeeper", "Cinderwake: Keeper of the Flame", "As Cinderwake, keep your Heat at maximum for 60 seconds straight without Stolen Heart.");
            Ach("CinderwakeWayfarer", "Cinderwake: Never Stop Moving", "As Cinderwake, refresh your jumps with Comet Dive or Ember Grapple 5 times within 12 seconds.");
            Ach("CinderwakeIlya", "Cinderwake: For Ilya", "As Cinderwake, beat the game.");
            Ach("CinderwakeMastery", "Cinderwake: Mastery", "As Cinderwake, beat the game or obliterate on Monsoon.");
            Ach("CinderwakeGrandMastery", "Cinderwake: Grand Mastery", "As Cinderwake, beat the game or obliterate on Typhoon or Eclipse.");

            Add("CINDERWAKE_KEYWORD_HEAT", "<style=cKeywordName>Heat</style><style=cSub>Builds slowly while sprinting and airborne (max 100). The Flame eats it fast when you stand still. Above 50 Heat, attacks <style=cIsDamage>ignite</style>.</style>");

            Add("CINDERWAKE_PASSIVE_NAME", "Stolen Flame");
            Add("CINDERWAKE_PASSIVE_DESC", "The heart of a dead world burns in you. Sprinting and being airborne slowly builds <style=cIsUtility>Heat</style> (up to 100); stand still and the Flame <style=cIsHealth>eats it quickly</style>. Above <style=cIsUtility>50 Heat</style>, your attacks <style=cIsDamage>ignite</style> enemies.");

            Add("CINDERWAKE_PRIMARY_NAME", "Flicker Strikes");
            Add("CINDERWAKE_PRIMARY_DESC", "<style=cIsUtility>Agile.</style> Crack a <style=cIsDamage>piercing</style> whip for <style=cIsDamage>" + Pct(bFlicker) + " damage</style>. Every third strike deals <style=cIsDamage>" + Pct(bFlickerFin) + " damage</style> and <style=cIsDamage>ignites</style>.");

            Add("CINDERWAKE_PRIMARY_ALT_NAME", "Wisp Bolts");
            Add("CINDERWAKE_PRIMARY_ALT_DESC", "<style=cIsUtility>Agile.</style> Fire a bolt of blue flame for <style=cIsDamage>" + Pct(bWisp) + " damage</style>. Fires up to <style=cIsUtility>35% faster</style> with more Heat.");

            Add("CINDERWAKE_SECONDARY_NAME", "Comet Dive");
            Add("CINDERWAKE_SECONDARY_DESC", "<style=cIsUtility>Agile.</style> Flip and dive toward the ground, exploding for <style=cIsDamage>" + Pct(bComet) + " damage</style>. If it hits, <style=cIsUtility>refresh your jumps</style> and gain Heat.");

            Add("CINDERWAKE_SECONDARY_ALT_NAME", "Ember Grapple");
            Add("CINDERWAKE_SECONDARY_ALT_DESC", "<style=cIsUtility>Agile.</style> Lash your whip onto terrain or an enemy and <style=cIsUtility>reel yourself in</style>. Grappling an enemy slams it for <style=cIsDamage>" + Pct(bGrapple) + " damage</style> and <style=cIsUtility>refreshes your jumps</style>.");

            Add("CINDERWAKE_UTILITY_NAME", "Flame Wake");
            Add("CINDERWAKE_UTILITY_DESC", "<style=cIsUtility>Agile.</style> <style=cIsUtility>Dash</style> where you are looking, even <style=cIsUtility>upward into the air</style>, while <style=cIsUtility>invulnerable</style>, dealing <style=cIsDamage>" + Pct(bWake) + " damage</style> to enemies you pass through. Leaves a <style=cIsDamage>burning trail</style> and grants <style=cIsUtility>bonus speed</style>. Holds <style=cIsUtility>2 charges</style>.");

            Add("CINDERWAKE_UTILITY_ALT_NAME", "Shrine Lantern");
            // The lantern heal figure comes from Tuning.LanternMend, not from a config entry.
            Add("CINDERWAKE_UTILITY_ALT_DESC", "Set down the Keepers' lantern. Use again within 10 seconds to <style=cIsUtility>return</style> to its light, exploding at both ends for <style=cIsDamage>" + Pct(bAnchor) + " damage</style> and <style=cIsHealing>healing for " + (SkillStates.Tuning.LanternMend * 100f).ToString("0") + "% of your max health</style>.");

            Add("CINDERWAKE_SPECIAL_NAME", "Supernova Run");
            Add("CINDERWAKE_SPECIAL_DESC", "Consume all Heat and become an <style=cIsUtility>invulnerable</style> comet for " + SkillStates.Tuning.NovaDuration.ToString("0") + " seconds, dealing <style=cIsDamage>" + Pct(bNovaContact) + " damage</style> on contact. Ends in an explosion for <style=cIsDamage>" + Pct(bNovaMin) + "-" + Pct(bNovaMax) + " damage</style> based on Heat consumed.");

            Add("CINDERWAKE_SPECIAL_ALT_NAME", "Stolen Heart");
            // Reads CinderwakeHeat.MendStolenHeart, which BindExtraConfig already set. With the
            // default 0.02, the "0.#" format prints "2".
            Add("CINDERWAKE_SPECIAL_ALT_DESC", "Let the stolen heart of your world burn freely for " + bWildDur.Value.ToString("0") + " seconds: <style=cIsUtility>Heat is locked at maximum</style>, you gain <style=cIsUtility>movement speed</style>, <style=cIsHealing>heal " + (CinderwakeHeat.MendStolenHeart * 100f).ToString("0.#") + "% of your max health per second</style>, and leave <style=cIsDamage>burning trails</style> wherever you run.");

            Add("CINDERWAKE_SPECIAL_SCEPTER_NAME", "Collapsar Run");
            // Scepter figures are derived from the base entries: with defaults, contact damage is
            // 3 × 2 = 600%, the explosion is 6 × 1.5 = 900% to 15 × 1.5 = 2250%, and the duration
            // is NovaDuration plus 2 seconds.
            Add("CINDERWAKE_SPECIAL_SCEPTER_DESC", "Consume all Heat and become an <style=cIsUtility>invulnerable</style> comet for " + (SkillStates.Tuning.NovaDuration + 2f).ToString("0") + " seconds, dealing <style=cIsDamage>" + (bNovaContact.Value * 2f * 100f).ToString("0") + "% damage</style> on contact. Ends in a <style=cIsUtility>huge</style> explosion for <style=cIsDamage>" + (bNovaMin.Value * 1.5f * 100f).ToString("0") + "-" + (bNovaMax.Value * 1.5f * 100f).ToString("0") + "% damage</style>.\n<color=#d299ff>SCEPTER: Longer, double contact damage, x1.5 bigger explosion.</color>");

            Add("CINDERWAKE_SPECIAL_ALT_SCEPTER_NAME", "Heartfire");
            // With the default 8-second Wildfire, the scepter text reads 14 seconds.
            Add("CINDERWAKE_SPECIAL_ALT_SCEPTER_DESC", "Let the stolen heart of your world burn freely for " + (bWildDur.Value + 6f).ToString("0") + " seconds: <style=cIsUtility>Heat is locked at maximum</style>, you gain <style=cIsUtility>a lot of movement speed</style>, <style=cIsHealing>heal " + (CinderwakeHeat.MendStolenHeart * 100f).ToString("0.#") + "% of your max health per second</style>, and leave <style=cIsDamage>burning trails</style> wherever you run.\n<color=#d299ff>SCEPTER: +6 seconds and extra speed.</color>");

            void Ach(string id, string name, string desc)
            {
                // Achievement tokens use the upper-cased id, so "CinderwakeKeeper" produces
                // ACHIEVEMENT_CINDERWAKEKEEPER_NAME and ACHIEVEMENT_CINDERWAKEKEEPER_DESCRIPTION.
                var key = id.ToUpperInvariant();
                Add("ACHIEVEMENT_" + key + "_NAME", name);
                Add("ACHIEVEMENT_" + key + "_DESCRIPTION", desc);
            }
        }

        static void Add(string token, string text) => LanguageAPI.Add(token, text);

        // ---------------------------------------------------------------- model materials
        // The model's materials are fine but the shader was tuned for Unity's Standard shader,
        // so under the game's lighting it came out grey. HGStandard is what every survivor uses.

        private static void ConvertMaterials(GameObject model)
        {
            // If the shader cannot be loaded, every material keeps its original shader.
            var hgStandard = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            if (hgStandard == null) { Log.LogWarning("[Cinderwake] HGStandard not found, keeping the Standard shader."); return; }
            // Edits the shared material assets loaded from the bundle, so every copy of the model
            // made later uses the converted materials.
            foreach (var r in model.GetComponentsInChildren<Renderer>(true))
            foreach (var m in r.sharedMaterials)
            {
                // Skips empty material slots and materials already converted, which matters when a
                // material is shared by several renderers.
                if (m == null || m.shader == hgStandard) continue;
                // Values are read before the shader swap, because the old shader's properties may
                // not be readable afterwards. Missing ones default to white, black and 0.3
                // smoothness.
                var color = m.HasProperty("_Color") ? m.GetColor("_Color") : Color.white;
                var emissionColor = m.HasProperty("_EmissionColor") ? m.GetColor("_EmissionColor") : Color.black;
                float smooth = m.HasProperty("_Glossiness") ? m.GetFloat("_Glossiness") : 0.3f;
                bool emissive = m.IsKeywordEnabled("_EMISSION") && emissionColor.maxColorComponent > 0.01f;

                m.shader = hgStandard;
                m.SetColor("_Color", color);
                // The base texture is replaced with plain white, so colour comes only from _Color.
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", Texture2D.whiteTexture);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (emissive)
                {
                    float power = emissionColor.maxColorComponent;
                    // Emission is split into a normalised colour and a strength. An emission of
                    // (0, 2, 4) gives power 4, colour (0, 0.5, 1), and _EmPower 6 after the 1.5
                    // boost.
                    var emColor = emissionColor / power;
                    if (m.HasProperty("_EmTex")) m.SetTexture("_EmTex", Texture2D.whiteTexture);
                    if (m.HasProperty("_EmColor")) m.SetColor("_EmColor", emColor);
                    // HGStandard's _EmPower is a simple multiplier on _EmColor, so we boost it,
                    // otherwise the glow vanishes under the bloom and ambient light.
                    if (m.HasProperty("_EmPower")) m.SetFloat("_EmPower", power * 1.5f);
                }
                else if (m.HasProperty("_EmColor"))
                    m.SetColor("_EmColor", Color.black);
            }
        }

        /// <summary>
        /// Logs the full transform tree under root in one message, indented two spaces per depth
        /// level.
        /// </summary>
        private static void DumpHierarchy(Transform root)
        {
            var sb = new StringBuilder("[Cinderwake] Base model hierarchy:\n");
            void Walk(Transform t, int depth)
            {
                sb.Append(' ', depth * 2).Append(t.name).Append('\n');
                foreach (Transform c in t) Walk(c, depth + 1);
            }
            Walk(root, 0);
            Log.LogInfo(sb.ToString());
        }
    }
}
