/*
 * Runs the game without a window from typed commands. It reads the arguments, then installs or
 * removes the optional mod DLLs under BepInEx/plugins. Next it starts the host and the plug-in
 * loader, logs in a local user and steps one frame. After that it reads one command per line from
 * a script file or stdin. Each line that is not blank and not a # comment is echoed, split on
 * spaces and passed to Do. Do acts on the newest player controller, the character select, the run
 * or the mod options. An exception in a command is printed and the loop goes on; quit or end of
 * input stops it. The reports print in invariant culture and empty the sound, effect, chat and
 * trigger lists they show, so each report covers only what happened since the one before.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.Skills;
using RiskOfOptions;
using UnityEngine;

namespace Example
{
    // The host's part and no more: Unity's player loop, BepInEx's loader, the game's menu, character
    // select and a run, played from typed commands (stdin or a script file). See README.md.
    public static class Program
    {
        /// <summary>
        /// Maps the word given after --mod, compared in lower case, to a folder and DLL name under
        /// BepInEx/plugins; the DLL is copied from the mods folder beside the executable.
        /// </summary>
        static readonly Dictionary<string, string> Mods = new Dictionary<string, string>
        {
            { "riskofoptions", "RiskOfOptions" },
            { "scepter", "AncientScepter" },
        };

        static readonly List<GameObject> spawned = new List<GameObject>();

        public static int Main(string[] args)
        {
            // The game folder defaults to the executable's own folder. script stays null when no
            // other argument is given, which makes the loop read stdin.
            string game = AppContext.BaseDirectory, script = null;
            var mods = new HashSet<string>();
            for (int i = 0; i < args.Length; i++)
            {
                // --game and --mod consume the next argument. Any other argument, including an
                // unknown flag, is taken as the script path, and the last one wins.
                if (args[i] == "--game") game = args[++i];
                else if (args[i] == "--mod") mods.Add(args[++i].ToLowerInvariant());
                else if (args[i] == "--help") { Console.WriteLine(Usage); return 0; }
                else script = args[i];
            }
            // Made absolute here, so a relative --game is resolved against the current directory.
            game = Path.GetFullPath(game);
            var plugins = Path.Combine(game, "BepInEx", "plugins");
            // Installing a mod is copying its DLL into the plugins folder; the ones not asked for are taken out.
            foreach (var m in Mods)
            {
                var dir = Path.Combine(plugins, m.Value);
                // Every known mod is visited, not only the requested ones, so an install left by
                // an earlier run is deleted when its flag is absent; a --mod word not in Mods does
                // nothing.
                if (mods.Contains(m.Key))
                {
                    Directory.CreateDirectory(dir);
                    // Overwrite is on, so running again replaces a DLL that is already installed.
                    File.Copy(Path.Combine(AppContext.BaseDirectory, "mods", m.Value + ".dll"), Path.Combine(dir, m.Value + ".dll"), true);
                }
                else if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }

            // The plugins folder must be prepared above before Chainloader.Start scans it. Login
            // and the first frame follow once every plug-in has been added, which is when its
            // Awake runs.
            Host.Start(game);
            Chainloader.Initialize(game);
            Chainloader.Start();
            LocalUserManager.Login();
            Host.Frame();

            // Both readers return null at end of input, which ends the loop just as quit does.
            var input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and # lines are skipped before the echo, so the transcript shows
                // only commands that ran.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // RemoveEmptyEntries means repeated spaces give no empty words. A command with too
                // few words throws inside Do and is printed as "error: ..." before the next line
                // is read; only a false return from Do breaks the loop.
                try { if (!Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) break; }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
            // The exit code is 0 even when commands failed.
            return 0;
        }

        const string Usage = "cinderwake-example [--game DIR] [--mod riskofoptions] [--mod scepter] [SCRIPT]\n" +
            "commands: menu | select NAME | skill SLOT VARIANT | skin N | run DIFFICULTY | stage NAME | spawn MASTER X Z |\n" +
            "  hold KEY | release KEY | press KEY | move X Z | aim X Y Z | wait SECONDS | give ITEM [N] |\n" +
            "  option SECTION KEY VALUE | options | end win|obliterate|lose | status | model | quit";

        /// <summary>
        /// Arguments are read by position with no count check, so a missing one throws and Main
        /// reports it. Do returns false only for quit.
        /// </summary>
        static bool Do(string[] a)
        {
            // The newest: a torn-down run's controller stays listed until the frame destroys it.
            var pc = PlayerCharacterMasterController.instances.LastOrDefault();
            switch (a[0])
            {
                case "quit": return false;
                case "menu": PrintGui(); break;
                case "select":
                    // The survivor list is printed after every select, whatever a[1] was, so a
                    // name can be checked against it.
                    CharacterSelect.Select(a[1]);
                    Console.WriteLine("survivors: " + string.Join(", ", SurvivorCatalog.allSurvivorDefs.Select(s => s.cachedName)));
                    break;
                case "skill":
                    // The slot is parsed case-insensitively. The skill def is looked up only when
                    // SetSkillVariant accepts it. For example, "skill primary 1" reads variant 1
                    // of the primary family on the selected survivor's body prefab.
                    var pick = CharacterSelect.SetSkillVariant(Slot(a[1]), int.Parse(a[2]))
                        ? CharacterSelect.survivor.bodyPrefab.GetComponent<SkillLocator>().GetSkill(Slot(a[1])).skillFamily.variants[int.Parse(a[2])].skillDef : null;
                    Console.WriteLine(pick != null ? "skill " + a[1] + " " + a[2] + " picked: " + Language.GetString(pick.skillNameToken) + ": "
                        + Language.GetString(pick.skillDescriptionToken) : "no such skill");
                    break;
                case "skin":
                    var skins = CharacterSelect.BodySkins();
                    // n indexes BodySkins. The name and icon are read before SetSkin runs, so a
                    // refused skin still prints its name, and an index past the end throws before
                    // SetSkin is tried.
                    var n = uint.Parse(a[1]);
                    Console.WriteLine("skin " + a[1] + " " + Language.GetString(skins[n].nameToken) + (skins[n].icon != null ? " (icon)" : "")
                        + (CharacterSelect.SetSkin(n) ? " picked" : " refused: locked"));
                    break;
                case "run": Run.Begin(Difficulty(a[1])); break;
                // Run.instance exists only after a run command, so stage, and end below, throw
                // before one.
                case "stage": Run.instance.AdvanceStage(a[1]); break;
                case "spawn":
                    // Y is always 0 and the master joins the monster team; "spawn X 3 -2" places
                    // it at (3, 0, -2).
                    var m = Spawner.SpawnMaster(a[1], new Vector3(F(a[2]), 0f, F(a[3])), TeamIndex.Monster);
                    Console.WriteLine("spawned " + m.GetBody().name);
                    break;
                // The held set lasts across frames until release. pc is null before a player
                // exists, so this and the other input commands throw, and Main reports the error.
                case "hold": pc.held.Add(a[1]); break;
                case "release": pc.held.Remove(a[1]); break;
                // The key is held for exactly one Host.Frame and then released, so a one-frame tap
                // needs no wait.
                case "press": pc.held.Add(a[1]); Host.Frame(); pc.held.Remove(a[1]); break;
                // The move vector stays until the next move. Y is 0, so "move 0 1" walks along +Z.
                case "move": pc.move = new Vector3(F(a[1]), 0f, F(a[2])); break;
                // Only the direction is kept: "aim 0 0 2" and "aim 0 0 1" give the same aim.
                case "aim": pc.aim = new Vector3(F(a[1]), F(a[2]), F(a[3])).normalized; break;
                // The argument is in seconds, as a float, not a count of frames.
                case "wait": Host.Run(F(a[1])); break;
                case "give":
                    // The count defaults to 1 when no N is given.
                    pc.master.inventory.GiveItem(ItemCatalog.FindItemDef(a[1]), a.Length > 2 ? int.Parse(a[2]) : 1);
                    break;
                case "options":
                    // One line per RiskOfOptions page, with its key and description, followed by
                    // each of its options' Describe text.
                    foreach (var page in ModSettingsManager.Pages)
                    {
                        Console.WriteLine("page " + page.Key + ": " + page.Value.description + (page.Value.icon != null ? " (icon)" : ""));
                        foreach (var o in page.Value.options) Console.WriteLine("  " + o.Describe());
                    }
                    break;
                case "option":
                    // The first option on any page whose Section and Key match exactly gets a[3]
                    // as text. No match makes First throw, and a value containing spaces cannot be
                    // passed.
                    ModSettingsManager.Pages.Values.SelectMany(p => p.options).First(o => o.Section == a[1] && o.Key == a[2]).Set(a[3]);
                    break;
                case "end":
                    // Any word other than win or obliterate ends the run as a loss. The
                    // achievements are printed after End has run.
                    Run.instance.End(a[1] == "win" ? RoR2Content.GameEndings.MainEnding
                        : a[1] == "obliterate" ? RoR2Content.GameEndings.ObliterationEnding : RoR2Content.GameEndings.StandardLoss);
                    Console.WriteLine("achievements: " + string.Join(", ", AchievementManager.granted));
                    break;
                case "status": Status(pc); break;
                case "model": PrintModel(pc); break;
                default: Console.WriteLine("unknown command; " + Usage); break;
            }
            return true;
        }

        /// <summary>
        /// Invariant culture, so '.' is the decimal point whatever the machine's culture.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Euler angles in Unity's order (Z, then X, then Y), read back from where the axes point.
        static string Euler(Quaternion q)
        {
            // Pitch is minus the asin of forward's height, yaw is atan2 of forward's x over z, and
            // roll is atan2 of right's height over up's height. For a 90° turn about Y, forward is
            // (1,0,0), right is (0,0,-1) and up is (0,1,0), giving (0.0, 90.0, 0.0). The clamp
            // keeps rounding past ±1 out of Asin.
            Vector3 f = q * Vector3.forward, r = q * Vector3.right, u = q * Vector3.up;
            return V(new Vector3(0f - Mathf.Asin(Mathf.Clamp(f.y, -1f, 1f)), Mathf.Atan2(f.x, f.z), Mathf.Atan2(r.y, u.y)) * Mathf.Rad2Deg);
        }

        static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);

        /// <summary>
        /// Case-insensitive, and Enum.Parse also accepts a number.
        /// </summary>
        static SkillSlot Slot(string s) => (SkillSlot)Enum.Parse(typeof(SkillSlot), s, true);

        /// <summary>
        /// The three game names map to fixed indices. Anything else goes to Enum.Parse
        /// case-insensitively, so a DifficultyIndex member name or a number works and other text
        /// throws.
        /// </summary>
        static DifficultyIndex Difficulty(string s)
        {
            switch (s)
            {
                case "drizzle": return DifficultyIndex.Easy;
                case "rainstorm": return DifficultyIndex.Normal;
                case "monsoon": return DifficultyIndex.Hard;
                case "typhoon": return (DifficultyIndex)11;
                default: return (DifficultyIndex)Enum.Parse(typeof(DifficultyIndex), s, true);
            }
        }

        static void Status(PlayerCharacterMasterController pc)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "== t={0:0.00}s scene={1}", Time.time,
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
            // With no body (before a run or when the master has none), only the character-select
            // display's triggers are printed, and only if a display exists.
            var body = pc != null ? pc.master.GetBody() : null;
            if (body != null)
            {
                // The host does not know the mod's types; the Heat meter is read by its field name.
                var heat = body.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == "CinderwakeHeat");
                var hc = body.healthComponent;
                var motor = body.characterMotor;
                // Heat prints 0 when the body has no component of that type name.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "{0} hp {1:0.0}/{2:0.0} pos {3} heat {4:0.0} {5} jumps {6} speed {7:0.00} sprinting {8}",
                    body.name, hc.health, hc.fullHealth, V(body.transform.position), heat != null ? (float)heat.GetType().GetField("heat").GetValue(heat) : 0f,
                    motor.isGrounded ? "grounded" : "airborne", motor.jumpCount, body.moveSpeed, body.isSprinting));
                Console.WriteLine("buffs: " + Buffs(body));
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "per level: +{0:0.##} hp +{1:0.##} damage", body.levelMaxHealth, body.levelDamage));
                var sl = body.skillLocator;
                // Only the four fixed slots are listed; a family that is not set shows "?", and a
                // missing skill def prints as empty.
                foreach (var s in new[] { sl.primary, sl.secondary, sl.utility, sl.special })
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "skill {0}: {1} stock {2}/{3} cooldown {4:0.00}",
                        s.skillFamily != null ? s.skillFamily.name : "?", s.skillDef?.skillName, s.stock, s.maxStock, s.cooldownRemaining));
                foreach (var esm in body.GetComponents<EntityStateMachine>())
                    Console.WriteLine("machine " + esm.customName + ": " + (esm.state != null ? esm.state.GetType().Name : "none"));
                var model = body.modelLocator.modelTransform;
                PrintTriggers(model);
                Console.WriteLine("model hidden: " + (model.GetComponent<CharacterModel>().invisibilityCount > 0));
            }
            else if (CharacterSelect.display != null) PrintTriggers(CharacterSelect.display.transform);
            // Every other body is listed as "enemy" whatever its team; with no player body, body
            // is null and every body is listed.
            foreach (var e in CharacterBody.instancesList.Where(b => b != body))
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "enemy {0} hp {1:0.0}/{2:0.0} pos {3} buffs {4}",
                    e.name, e.healthComponent.health, e.healthComponent.fullHealth, V(e.transform.position), Buffs(e)));
            // Sounds and effects are cleared once printed, so each status shows only those since
            // the previous status. The vfx line then groups same-named CW_ objects, so three "CW_A
            // on Hand" print as "CW_A on Hand x3".
            Console.WriteLine("sounds: " + string.Join(", ", Util.playedSounds));
            Util.playedSounds.Clear();
            Console.WriteLine("effects: " + string.Join(", ", EffectManager.spawned));
            EffectManager.spawned.Clear();
            // The mod's own effects (CinderwakeVFX objects) alive now.
            Console.WriteLine("vfx: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Transform>()
                .Where(t => t.name.StartsWith("CW_") && !t.name.StartsWith("CW_Anchor_")).Select(t => t.name + (t.parent != null ? " on " + t.parent.name : "")
                    + (t.GetComponent<ParticleSystem>() is ParticleSystem ps && ps.emission.enabled ? " rate " + ps.emission.rateOverTime.constantMax.ToString("0.##", CultureInfo.InvariantCulture) : ""))
                .GroupBy(n => n).Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""))));
            // The chat log is emptied after printing too, and the GUI of the last frame ends the
            // report.
            foreach (var c in Chat.log) Console.WriteLine("chat: " + c);
            Chat.log.Clear();
            PrintGui();
        }

        static void PrintTriggers(Transform model)
        {
            // For each Animator under the model: the triggers fired since the last print, the
            // Action layer's weight (0 when there is no such layer), the speed, every layer's
            // weight and every parameter. Bool parameters print True/False; all others are read
            // with GetFloat.
            foreach (var anim in model.GetComponentsInChildren<Animator>())
            {
                Console.WriteLine("triggers " + anim.name + ": " + string.Join(", ", anim.firedTriggers)
                    + string.Format(CultureInfo.InvariantCulture, " (action layer {0:0.00}, speed {1:0.##})",
                    anim.GetLayerIndex("Action") >= 0 ? anim.GetLayerWeight(anim.GetLayerIndex("Action")) : 0f, anim.speed));
                // Cleared here, so the next status shows only triggers fired after this one.
                anim.firedTriggers.Clear();
                Console.WriteLine("animator " + anim.name + ": " + string.Join(", ", Enumerable.Range(0, anim.layerCount).Select(i =>
                    anim.GetLayerName(i) + string.Format(CultureInfo.InvariantCulture, " {0:0.00}", anim.GetLayerWeight(i)))) + "; " + string.Join(", ",
                    anim.parameters.Select(p => p.name + " " + (p.type == AnimatorControllerParameterType.Bool ? anim.GetBool(p.name).ToString()
                    : anim.GetFloat(p.name).ToString("0.00", CultureInfo.InvariantCulture)))));
            }
        }

        /// <summary>
        /// Walks every buff index in the catalog and keeps those with a count above zero, giving
        /// text like "A x2, B x1". It is empty when no buff is present.
        /// </summary>
        static string Buffs(CharacterBody b) => string.Join(", ", Enumerable.Range(0, BuffCatalog.buffCount)
            .Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Where(d => b.GetBuffCount(d) > 0)
            .Select(d => d.name + " x" + b.GetBuffCount(d)));

        static void PrintGui()
        {
            // One line per GUI draw of the last frame: kind, rect, alpha, and the text in quotes
            // when there is some.
            foreach (var d in GUI.LastFrame)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "gui {0} ({1:0},{2:0},{3:0},{4:0}) color a={5:0.00} {6}",
                    d.kind, d.rect.x, d.rect.y, d.rect.width, d.rect.height, d.color.a, d.text != null ? "\"" + d.text + "\"" : ""));
        }

        // The model under the player's body (or, before a run, the character-select display): every
        // object with its scale, position and rotation, whether it is active, and its renderers' state.
        static void PrintModel(PlayerCharacterMasterController pc)
        {
            var body = pc != null ? pc.master.GetBody() : null;
            // Before a run there is no body, so the CharacterModel under the select display is
            // used; that path needs a display.
            var root = body != null ? body.modelLocator.modelTransform : CharacterSelect.display.GetComponentInChildren<CharacterModel>().transform;
            void Walk(Transform t, int depth)
            {
                var line = new string(' ', depth * 2) + t.name + (t.gameObject.activeSelf ? "" : " (inactive)")
                    + string.Format(CultureInfo.InvariantCulture, " scale {0:0.###} pos {1} rot {2}", t.localScale.y, V(t.localPosition), Euler(t.localRotation));
                foreach (var r in t.GetComponents<Renderer>())
                {
                    // sharedMaterial is read because reading Renderer.material would create a
                    // per-renderer copy.
                    var mat = r.sharedMaterial;
                    // _Color and _EmPower are printed only when the material's shader has them.
                    line += " [" + r.GetType().Name + (r.enabled ? "" : " off") + (mat != null ? " " + mat.name + " " + mat.shader.name
                        + (mat.HasProperty("_Color") ? " color " + mat.GetColor("_Color") : "")
                        + (mat.HasProperty("_EmPower") ? " empower " + mat.GetFloat("_EmPower").ToString("0.##", CultureInfo.InvariantCulture) : "") : "") + "]";
                }
                Console.WriteLine(line);
                // Depth-first in child order, indented two spaces per level.
                foreach (Transform c in t) Walk(c, depth + 1);
            }
            Walk(root, 0);
            var cm = root.GetComponent<CharacterModel>();
            // One line per base renderer info of the root's CharacterModel, giving the renderer,
            // its default material and its shadow mode.
            foreach (var ri in cm.baseRendererInfos)
                Console.WriteLine("rendererInfo " + ri.renderer.name + " " + ri.defaultMaterial.name + " shadows " + ri.defaultShadowCastingMode);
        }
    }
}
