using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace Cinderwake
{
    /// <summary>
    /// Chooses a Wwise event for each sound slot once at Init, then plays them by name.
    /// </summary>
    public static class CinderwakeSounds
    {
        // Final Wwise event names per slot (null = silent).
        public static string Swing;      // basic whip hit
        public static string SwingHeavy; // third swing
        public static string Crack;      // whip crack on hit frame
        public static string DiveStart;  // Comet Dive flight begins
        public static string DiveImpact; // Comet Dive lands
        public static string Dash;       // Flame Wake
        public static string Burn;       // fire/ignite flavor
        public static string NovaStart;  // Supernova Run begins
        public static string NovaEnd;    // Supernova Run final explosion
        public static string HeatHot;    // heat passes 50
        public static string HeatFull;   // heat reaches 100
        public static string Bolt;       // Wisp Bolts shot
        public static string Teleport;   // Ember Anchor
        public static string Footstep;   // footsteps while running
        public static string Land;       // hard landing
        public static string Death;      // death

        /// <summary>
        /// Null when the list could not be read. Pick then uses the first candidate without
        /// checking it.
        /// </summary>
        private static HashSet<string> events; // available Wwise event names (if file readable)

        // Read the list of Wwise events from the game's own data
        // (RoR2/Audio/GeneratedSoundBanks/Windows/SoundbanksInfo.xml).
        private static HashSet<string> LoadEventNames(string pluginDir)
        {
            try
            {
                string path = Path.Combine(Application.streamingAssetsPath,
                    "Audio", "GeneratedSoundBanks", "Windows", "SoundbanksInfo.xml");
                if (!File.Exists(path))
                {
                    CinderwakePlugin.Log.LogWarning("[Cinderwake] SoundbanksInfo.xml not found, using default event names: " + path);
                    return null;
                }
                string xml = File.ReadAllText(path);
                var set = new HashSet<string>();
                // Only quoted Name values starting with "Play_" are kept. Repeats collapse in the
                // set.
                foreach (Match m in Regex.Matches(xml, "Name=\"(Play_[^\"]+)\""))
                    set.Add(m.Groups[1].Value);
                // Dump the list next to the plugin so names can be picked in the config file.
                var sb = new StringBuilder();
                foreach (string e in set.OrderBy(e => e)) sb.AppendLine(e);
                // A failure writing this file is only logged; the list that was read is kept.
                try { File.WriteAllText(Path.Combine(pluginDir, "cinderwake_sound_events.txt"), sb.ToString()); }
                catch (Exception e) { CinderwakePlugin.Log.LogWarning("[Cinderwake] Could not write sound list: " + e.Message); }
                CinderwakePlugin.Log.LogInfo("[Cinderwake] " + set.Count + " sound events found.");
                return set;
            }
            catch (Exception e)
            {
                CinderwakePlugin.Log.LogWarning("[Cinderwake] Could not read sound list: " + e.Message);
                return null;
            }
        }

        public static void Init(ConfigFile cfg, string pluginDir)
        {
            // Must be set before any Pick call, since Pick searches it.
            events = LoadEventNames(pluginDir);

            // Candidates are commonly used in-game sounds (Mercenary whip SFX, Loader/Wisp/Teleporter fx).
            // Each slot picks the first existing candidate unless a name is set in the config file,
            // so customization is: write any Wwise event name into the config file (see cinderwake_sound_events.txt).
            Swing = Pick(cfg, "Swing", "Light whip swing",
                new[] { "Play_merc_sword_swing", "Play_bandit2_m2_slash", "Play_loader_m1_swing", "Play_croco_m1_swing" },
                new[] { new[] { "merc", "swing" }, new[] { "swing" } });
            SwingHeavy = Pick(cfg, "SwingHeavy", "Heavy (3rd) swing",
                new[] { "Play_merc_m1_hard_swing", "Play_merc_sword_swing", "Play_loader_m1_swing" },
                new[] { new[] { "hard", "swing" }, new[] { "swing" } });
            Crack = Pick(cfg, "Crack", "Whip crack (on hit frame)",
                new[] { "Play_bandit2_m2_impact", "Play_merc_sword_impact", "Play_railgunner_m1_fire" },
                new[] { new[] { "bandit", "impact" }, new[] { "crack" }, new[] { "snap" } });
            DiveStart = Pick(cfg, "DiveStart", "Comet Dive start",
                new[] { "Play_loader_m2_launch", "Play_merc_shift_start", "Play_huntress_shift_start" },
                new[] { new[] { "launch" }, new[] { "shift", "start" } });
            DiveImpact = Pick(cfg, "DiveImpact", "Comet Dive impact",
                new[] { "Play_loader_R_shock", "Play_loader_m2_impact", "Play_parent_attack1_slam" },
                new[] { new[] { "slam" }, new[] { "loader", "impact" }, new[] { "explo" } });
            Dash = Pick(cfg, "Dash", "Flame Wake dash",
                new[] { "Play_huntress_shift_mini_blink", "Play_merc_shift_slice", "Play_huntress_shift_start" },
                new[] { new[] { "blink" }, new[] { "dash" } });
            Burn = Pick(cfg, "Burn", "Fire / ignite",
                new[] { "Play_item_proc_igniteOnKill", "Play_mage_m1_shoot", "Play_lemurianBruiser_m1_shoot" },
                new[] { new[] { "ignite" }, new[] { "fire" }, new[] { "flame" } });
            NovaStart = Pick(cfg, "NovaStart", "Supernova Run start",
                new[] { "Play_mage_R_start", "Play_mage_shift_start", "Play_captain_m2_tazer_shoot" },
                new[] { new[] { "mage", "start" }, new[] { "flamethrower" } });
            NovaEnd = Pick(cfg, "NovaEnd", "Supernova Run final explosion",
                new[] { "Play_mage_R_end", "Play_item_use_meteor_impact", "Play_engi_M2_explo" },
                new[] { new[] { "meteor" }, new[] { "explo" } });
            HeatHot = Pick(cfg, "HeatHot", "Heat passes 50",
                new[] { "Play_mage_m1_cast_fire", "Play_item_proc_igniteOnKill", "Play_mage_m1_shoot" },
                new[] { new[] { "ignite" }, new[] { "fire" } });
            HeatFull = Pick(cfg, "HeatFull", "Heat reaches 100",
                new[] { "Play_item_proc_crit_cooldown", "Play_UI_levelUp_player", "Play_mage_R_start" },
                new[] { new[] { "levelup" }, new[] { "cooldown" } });
            Bolt = Pick(cfg, "Bolt", "Wisp Bolts shot",
                new[] { "Play_mage_m1_shoot", "Play_mage_m1_cast_fire", "Play_wisp_attack_fire" },
                new[] { new[] { "mage", "m1" }, new[] { "shoot" } });
            Teleport = Pick(cfg, "Teleport", "Ember Anchor teleport",
                new[] { "Play_huntress_shift_start", "Play_imp_shift_dissapear", "Play_huntress_shift_mini_blink" },
                new[] { new[] { "teleport" }, new[] { "blink" } });
            Footstep = Pick(cfg, "Footstep", "Footsteps while running",
                new[] { "Play_player_footstep", "Play_merc_step" },
                new[] { new[] { "player", "footstep" }, new[] { "footstep" } });
            Land = Pick(cfg, "Land", "Hard landing",
                new[] { "Play_char_land", "Play_player_land", "Play_loader_m2_impact" },
                new[] { new[] { "char", "land" }, new[] { "land" } });
            Death = Pick(cfg, "Death", "Death",
                new[] { "Play_mage_R_end", "Play_item_proc_igniteOnKill" },
                new[] { new[] { "death" } });

            CinderwakePlugin.Log.LogInfo("[Cinderwake] Sounds: Bolt=" + Bolt + ", Teleport=" + Teleport);
            CinderwakePlugin.Log.LogInfo("[Cinderwake] Sounds: Swing=" + Swing + ", SwingHeavy=" + SwingHeavy +
                ", Crack=" + Crack + ", DiveStart=" + DiveStart + ", DiveImpact=" + DiveImpact + ", Dash=" + Dash +
                ", Burn=" + Burn + ", NovaStart=" + NovaStart + ", NovaEnd=" + NovaEnd + ", HeatHot=" + HeatHot +
                ", HeatFull=" + HeatFull);
        }

        // Play a Wwise event on an object (empty/null name = silence).
        public static void Play(string ev, GameObject go)
        {
            if (string.IsNullOrEmpty(ev) || go == null) return;
            Util.PlaySound(ev, go);
        }

        // Resolve the final name for a slot: user-entered name / 'none' / automatic pick from candidates.
        private static string Pick(ConfigFile cfg, string key, string desc, string[] candidates, string[][] keywordSets)
        {
            // 'none' (or 'yok') silences the slot.
            var entry = cfg.Bind("Sounds", key, "",
                desc + ". Leave empty for automatic selection, or enter any Wwise event name (see cinderwake_sound_events.txt in the plugin folder). Enter 'none' to mute.");
            // A missing value counts as empty. Surrounding spaces are dropped.
            var v = (entry.Value ?? "").Trim();
            string lower = v.ToLowerInvariant();
            // Case-insensitive, so "None" and "YOK" also mute.
            if (lower == "none" || lower == "yok") return null;
            // A typed name is used as written, even if it is not in the event list.
            if (v.Length > 0) return v;
            // Without the list, the first candidate is used and may not exist.
            if (events == null) return candidates[0];
            // Exact candidate match
            foreach (var c in candidates)
                if (events.Contains(c)) return c;
            // Keyword fallback
            foreach (var kws in keywordSets)
            {
                // Keyword sets are tried in order. Every keyword of a set must appear, ignoring
                // case, and the shortest matching name wins. For {"swing"}, a shorter name beats
                // "Play_merc_m1_hard_swing".
                string pick = events.Where(e => kws.All(k => e.ToLowerInvariant().Contains(k))).OrderBy(e => e.Length).FirstOrDefault();
                if (pick != null) return pick;
            }
            return null; // no suitable sound found: stay silent
        }
    }
}
