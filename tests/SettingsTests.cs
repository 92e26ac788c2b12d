/*
 * Checks the plug-in's settings: the written config file, values edited there and applied at the
 * next start, the Risk of Options page and its live changes, slider ranges, the Ancient Scepter
 * upgrades and the picking of sound events. WithSettings builds a Game with a given config and, on
 * request, a sound bank list for the sound picker to read. Near and the Lemurian pattern turn
 * numbers in the output into checks with a tolerance. The hit-point checks fit a Lemurian at 80
 * hp: 80 - 3 x 20 = 20 with base damage 20, and 80 - 3 x 12 = 44 with damage 12.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Passes when actual lies in [expected - tolerance, expected + tolerance], bounds
        /// included; the tolerance is 1 unless one is given.
        /// </summary>
        static void Near(float expected, float actual, float tolerance = 1f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

        /// <summary>
        /// Captures a Lemurian's current hit points from a status line.
        /// </summary>
        const string Lemurian = @"enemy LemurianBody\(Clone\) hp ([\d.]+)";

        /// <summary>
        /// The folder under the game root from which the sound bank list is read.
        /// </summary>
        static string Banks(Game game) => Path.Combine(game.Root, "Risk of Rain 2_Data", "StreamingAssets", "Audio", "GeneratedSoundBanks", "Windows");

        /// <summary>
        /// Always creates the bank folder, but writes SoundbanksInfo.xml only when soundList is
        /// set, with one Event element per name, as in &lt;Events&gt;&lt;Event
        /// Name="Play_swing"/&gt;...&lt;/Events&gt;.
        /// </summary>
        static Game WithSettings(string config, bool soundList = false)
        {
            var game = new Game(config);
            Directory.CreateDirectory(Banks(game));
            var names = "Play_swing Play_loader_m1_swing Play_bandit2_m2_slash Play_crack Stop_bandit_impact Play_bandit_impact_long Play_BANDIT_impact2";
            if (soundList)
                File.WriteAllText(Path.Combine(Banks(game), "SoundbanksInfo.xml"), "<Events>" + string.Join("", names.Split(' ').Select(n => $"<Event Name=\"{n}\"/>")) + "</Events>");
            return game;
        }

        [Fact]
        public void SettingsFileIsWrittenAndEditedValuesApplyAtTheNextStart()
        {
            var game = new Game();
            // An empty script is enough to start the game once and have the settings file written.
            game.Play("");
            var file = File.ReadAllText(game.Config);
            Assert.Contains("## Base max health (+30% per level). Requires a restart.\n# Setting type: Single\n# Default value: 100\nBaseHealth = 100", file);
            // There are 57 settings in all, and the Risk of Options test also counts 7 + 34 + 16 =
            // 57 entries.
            Assert.Equal(57, Regex.Matches(file, "# Default value:").Count);

            // Each assertion after the run traces one of these edits.
            File.WriteAllText(game.Config, "[Stats]\nBaseHealth = 200\nBaseDamage = 20\nBaseMoveSpeed = 7.5\n[Balance]\nFlickerStrikesDamage = 3\n"
                + "CometDiveCooldown = 9\n[Heat]\nGainMove = 40\n[HUD]\nBottomOffset = 300\n[Model]\nScale = 2\nYOffset = 1\n"
                + "[Visuals]\nCharacterSelectIntro = false\n[Skins]\nUnlockAllSkins = true\n");
            var output = game.Play("select Cinderwake\nskill primary 0\nwait 0.3\nstatus\nskin 5\nrun rainstorm\nspawn LemurianMaster 0 4\n"
                + "wait 0.1\nmodel\nhold primary\nwait 0.4\nrelease primary\nstatus\nmove 1 0\nwait 1\nstatus\npress secondary\nwait 1\nstatus\n");
            // FlickerStrikesDamage 3 shows as 300% in the skill text.
            Assert.Contains("whip for <style=cIsDamage>300% damage", output);
            Assert.DoesNotContain("mdlCinderwake: intro", output);
            Assert.Contains("(icon) picked", output);
            // Scale 2 times the default 1.25 gives 2.5, and YOffset 1 raises the model to y 1.0.
            Assert.Contains("mdlCinderwake scale 2.5 pos (0.0, 1.0, 0.0)", output);
            Assert.Matches(@"hp [\d.]+/200\.0", output);
            // Per level, 30% of 200 hp is 60, and 4 is 20% of base damage 20.
            Assert.Contains("per level: +60 hp +4 damage", output);
            Assert.Contains("speed 8.50", output);
            Near(20f, Game.All(output, Lemurian)[0]);
            Assert.Contains("gui texture (777,777,366,18)", output);
            Near(41f, Game.All(output, @"heat ([\d.]+)")[1], 3f);
            // With CometDiveCooldown 9, about 8 seconds of cooldown are left one second after the
            // dive.
            Near(8f, Game.All(output, @"CometDive stock 0/1 cooldown ([\d.]+)")[0], 0.1f);
            Assert.Contains("BaseMoveSpeed = 8.5", File.ReadAllText(game.Config));
        }

        [Fact]
        public void RiskOfOptionsPageListsEverySettingAndChangesApplyLive()
        {
            var game = new Game();
            // Run with the riskofoptions mod, the options command lists the page, and the option
            // commands then change Balance and Heat while the run goes on.
            var output = game.Play("options\nselect Cinderwake\nrun rainstorm\nspawn LemurianMaster 0 4\noption Balance FlickerStrikesDamage 3\n"
                + "hold primary\nwait 0.4\nrelease primary\noption Heat GainMove 20\nmove 1 0\nwait 1\nstatus\n", "--mod", "riskofoptions");
            Assert.Contains("page com.cinderwake.survivor: Cinderwake, Wanderer of the Blue Flame", output);
            Assert.Contains("next launch. (icon)", output);
            // There are 7 checkboxes, 34 sliders and 16 text fields, one for each setting.
            Assert.Equal(7, Regex.Matches(output, @"\] \w+: checkbox").Count);
            Assert.Equal(34, Regex.Matches(output, @"\] \w+: slider").Count);
            Assert.Equal(16, Regex.Matches(output, @"\] \w+: text").Count);
            // The whip at 300%, changed live, leaves about 80 - 3 x 12 = 44.
            Near(44f, Game.All(output, Lemurian)[0], 2f);
            // GainMove 20 over one second of moving gives about 21.
            Near(21f, Game.All(output, @"heat ([\d.]+)")[0], 2f);
            Assert.Contains("GainMove = 20", File.ReadAllText(game.Config));

            // Without the mod argument, no options page is built.
            output = game.Play("options\n");
            Assert.DoesNotContain("page ", output);
            Assert.DoesNotContain("[Error", game.Log);
        }

        // Key bounds before their section's, the section's before the Cooldown/Duration rule, else 3x the current value, at least 20.
        [Fact]
        public void SliderMaxTakesTheFirstMatchingBound()
        {
            var game = WithSettings("[Heat]\nGainMove = 12\n");
            var output = game.Play("options\n", "--mod", "riskofoptions");
            // GainMove 12 falls to the last rule, so its range is 3 x 12 = 36, above the floor of
            // 20.
            foreach (var line in new[] { "[HUD] BottomOffset: slider 0..1000", "[Stats] BaseHealth: slider 0..400", "[Stats] BaseDamage: slider 0..40",
                "[Model] Scale: slider 0..3", "[Model] YOffset: slider -2..3", "[HUD] Scale: slider 0..20", "[Balance] CometDiveCooldown: slider 0..30",
                "[Balance] WildfireDuration: slider 0..30", "[Balance] SupernovaMaxExplosion: slider 0..45", "[Heat] GainMove: slider 0..36 = 12" })
                Assert.Contains(line, output);
        }

        [Fact]
        public void ScepterUpgradesTheChosenSpecial()
        {
            // The hit points expected in the two comments below follow from move speed 0,
            // SupernovaContactDamage 1, SupernovaMinExplosion 2 and damage 12.
            var game = WithSettings("[Stats]\nBaseMoveSpeed = 0\n[Balance]\nSupernovaContactDamage = 1\nSupernovaMinExplosion = 2\n");
            var output = game.Play("select Cinderwake\nrun rainstorm\nspawn LemurianMaster 0 2\nwait 0.1\ngive AncientScepter\nhold special\nwait 0.1\n"
                + "release special\nwait 5.7\nspawn LemurianMaster 16 0\nstatus\nwait 0.5\nstatus\n", "--mod", "scepter");
            Assert.Contains("Ancient Scepter upgrades registered.", game.Log);
            // Before the echo of 'wait 0.5' the body is still in CollapsarRun, and after it the
            // body is back in its main state.
            Assert.Contains("machine Body: CollapsarRun", output.Split("> wait 0.5")[0]);
            Assert.Contains("machine Body: GenericCharacterMain", output.Split("> wait 0.5")[1]);
            var hp = Game.All(output, Lemurian);
            Near(50f, hp[0], 2f); // 24 contact (2 x 1 x 12) and its burn
            Near(44f, hp[3], 2f); // 36 explosion (1.5 x 2 x 12) at about 15 m

            // A fresh game with the second special chosen checks the Inferno upgrade.
            game = new Game();
            output = game.Play("select Cinderwake\nskill special 1\nrun rainstorm\nwait 0.1\ngive AncientScepter\nhold special\nwait 0.1\n"
                + "release special\nwait 13.3\nstatus\nwait 1\nstatus\n", "--mod", "scepter");
            Assert.Contains("CinderwakeInferno stock 0/1", output);
            // The Wildfire buff is present before the last one-second wait and gone after it.
            Assert.Contains("bdCinderwakeWildfire", output.Split("> wait 1\n")[0]);
            Assert.DoesNotContain("bdCinderwakeWildfire", output.Split("> wait 1\n")[1]);
            Assert.Contains("speed 14.45", output);

            // In a run without the scepter mod, the special stays unupgraded and nothing about the
            // scepter is logged.
            output = game.Play("select Cinderwake\nrun rainstorm\nwait 0.1\ngive AncientScepter\nwait 0.1\nstatus\n");
            Assert.Contains("CinderwakeSupernovaRun stock 1/1", output);
            Assert.DoesNotContain("Scepter", game.Log);
            Assert.DoesNotContain("[Error", game.Log);
        }

        [Fact]
        public void SkillsPlayTheSoundsPickedFromTheGamesList()
        {
            // Dash is set to a name that is not in the game's list, and it is still played as
            // given.
            var game = WithSettings("[Sounds]\nDash = My_Dash\n", true);
            var output = game.Play("select Cinderwake\nrun rainstorm\nspawn LemurianMaster 0 4\nhold primary\nwait 0.4\nrelease primary\n"
                + "press utility\nwait 0.2\nstatus\n");
            Assert.Matches("sounds: Play_bandit2_m2_slash, .*Play_BANDIT_impact2, My_Dash", output);
            var list = File.ReadAllLines(Path.Combine(game.Plugins, "Cinderwake", "cinderwake_sound_events.txt"));
            // The list written next to the plug-in holds six of the seven names given to
            // WithSettings.
            Assert.Equal(6, list.Length);
            Assert.Contains("Play_BANDIT_impact2", list);
        }

        // First present candidate in the slot's order; else keyword sets in order, the shortest Play_ name
        // holding the whole set (any case); else silent. 'none'/'YOK' mute; without the list, the first candidate.
        [Fact]
        public void SoundPickOrder()
        {
            // YOK and None both mute their slot, and None is matched even though its case differs
            // from 'none'.
            var game = WithSettings("[Sounds]\nTeleport = YOK\nBolt = None\n", true);
            game.Play("");
            Assert.Contains("Sounds: Bolt=, Teleport=", game.Log);
            // DiveStart stays empty because none of the seven listed names fits its candidates or
            // keyword sets.
            Assert.Contains("Swing=Play_bandit2_m2_slash, SwingHeavy=Play_loader_m1_swing, Crack=Play_BANDIT_impact2, DiveStart=, ", game.Log);

            // With the list gone, each slot takes its first candidate, while the muted slots stay
            // muted.
            File.Delete(Path.Combine(Banks(game), "SoundbanksInfo.xml"));
            game.Play("");
            Assert.Contains("Sounds: Bolt=, Teleport=", game.Log);
            Assert.Contains("Swing=Play_merc_sword_swing, SwingHeavy=Play_merc_m1_hard_swing, Crack=Play_bandit2_m2_impact, DiveStart=Play_loader_m2_launch", game.Log);
        }
    }
}
