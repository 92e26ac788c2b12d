/*
 * Checks what a player sees from start-up through a run: the menu notice, the error box, the
 * character select intro, Heat gain and drain with its sounds, buffs and aura, the Heat bar on the
 * GUI, animation triggers, footsteps and the aim bend. Each test plays a script and cuts the
 * output with Out into the blocks after one command, so the i-th block is the i-th time that
 * command ran. Get, and the helpers built on it, then pull numbers or text from each block.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        const string Run = "select Cinderwake\nrun rainstorm\n";

        /// <summary>
        /// Splits the output at each echoed prompt and keeps the blocks whose first line is exactly
        /// the command, as in "status\n...".
        /// </summary>
        static string[] Out(string output, string cmd) => output.Split("\n> ").Where(b => b.StartsWith(cmd + "\n")).ToArray();

        /// <summary>
        /// Returns the first capture group, or an empty string when the pattern does not match.
        /// </summary>
        static string Get(string block, string pattern) => Regex.Match(block, pattern).Groups[1].Value;

        /// <summary>
        /// Throws when a block has no heat reading, because the empty string does not parse; the
        /// invariant culture reads the dot as the decimal point.
        /// </summary>
        static float Heat(string s) => float.Parse(Get(s, " heat ([\\d.]+)"), CultureInfo.InvariantCulture);

        // Per status: new triggers, action layer weight, speed.
        static string Anim(string[] s) => string.Join("|", s.Select(b => Get(b, "triggers mdlCinderwake: (.*)")));

        [Fact]
        public void MenuNoticeForTwoMinutesOutsideARun()
        {
            // The menu is checked before the run, during it, 118 s after losing and 120 s after
            // losing, and the notice shows only in the first and third.
            var m = Out(new Game().Play("menu\n" + Run + "wait 0.5\nmenu\nend lose\nwait 118\nmenu\nwait 2\nmenu\n"), "menu");
            Assert.Equal(new[] { true, false, true, false }, m.Select(b => b.Contains("\"Cinderwake v0.18.0 loaded.\"")));
        }

        [Fact]
        public void ErrorBoxCutsLongErrorsAndMarksOptionalSteps()
        {
            var game = new Game();
            var cw = Path.Combine(game.Plugins, "Cinderwake");
            // The DLL is moved into a folder with a 200-letter name, so the line about the absent
            // bundle grows long.
            Directory.CreateDirectory(Path.Combine(cw, new string('x', 200)));
            File.Move(Path.Combine(cw, "Cinderwake.dll"), Path.Combine(cw, new string('x', 200), "Cinderwake.dll"));
            File.Delete(Path.Combine(cw, "cinderwake"));
            var line = Get(game.Play("menu\n"), "\n- (.*)\n");
            Assert.StartsWith("The file 'cinderwake'", line);
            Assert.EndsWith("xxx...", line);
            // The line has 263 characters: 260 kept plus the three dots.
            Assert.Equal(263, line.Length);

            game = new Game();
            var bundle = Path.Combine(game.Plugins, "Cinderwake", "cinderwake");
            // Dropping the bundle's lines that hold 'smr ' breaks the skins step, which the box
            // lists as optional.
            File.WriteAllLines(bundle, File.ReadAllLines(bundle).Where(l => !l.Contains("smr ")));
            Assert.Contains("\n- (optional) skins: ", game.Play("menu\n"));
        }

        [Fact]
        public void CharacterSelectIntroUnlessSwitchedOff()
        {
            var game = new Game();
            // The statuses come 0.82, 0.92, 1.68 and 2.28 s after select: the action layer is full
            // in the first three and back to 0 in the last.
            var output = game.Play("select Cinderwake\nwait 0.82\nstatus\nwait 0.1\nstatus\nwait 0.76\nstatus\nwait 0.6\nstatus\n");
            Assert.Matches("survivors: .*Cinderwake", output);
            var s = Out(output, "status");
            Assert.Matches("^intro \\(action layer 1.00.*\\| \\(action layer 1.00.*\\| \\(action layer 1.00.*\\| \\(action layer 0.00", Anim(s));
            Assert.Contains("sounds: \neffects: \nvfx: CW_Burst\n", s[0]);
            Assert.Contains("sounds: Play_bandit2_m2_impact\neffects: \nvfx: CW_Burst x2, CW_Ring, CW_Flash\n", s[1]);

            // With the intro switched off, a status after one second shows no trigger, no sound
            // and no effect.
            File.WriteAllText(game.Config, "[Visuals]\nCharacterSelectIntro = false\n");
            s = Out(game.Play("select Cinderwake\nwait 1\nstatus\n"), "status");
            Assert.StartsWith(" (action layer 0.00", Anim(s));
            Assert.Contains("sounds: \neffects: \nvfx: \n", s[0]);
        }

        [Fact]
        public void HeatBuildsMovingAndDrainsStandingStill()
        {
            var s = Out(new Game().Play(Run + "move 0 1\nhold sprint\nwait 1\nstatus\nwait 1\nstatus\npress jump\nwait 0.1\nstatus\nwait 0.4\nstatus\n"
                + "wait 1.5\nrelease sprint\nwait 0.5\nstatus\nwait 1\nstatus\nhold sprint\nwait 5\nstatus\nwait 6\nstatus\n"
                + "move 0 0\nwait 1\nstatus\nwait 0.5\nstatus\nwait 1\nstatus\n"), "status");
            // Statuses 0 and 1 come after one and two seconds of sprinting, 2 and 3 just after and
            // 0.5 s after a jump, 4 and 5 while walking after sprint is released, 6 and 7 after
            // long sprints, and 8 to 10 while standing still.
            var h = s.Select(Heat).ToArray();
            // Sprinting gains about 9 Heat a second.
            Assert.InRange(h[1] - h[0], 8.7, 9.3);
            Assert.Contains("airborne", s[3]);
            // In the air, Heat rises by 11 to 12 a second.
            Assert.InRange((h[3] - h[2]) / 0.4, 11, 12);
            // One second of walking adds about 4 Heat.
            Assert.InRange(h[5] - h[4], 3.7, 4.3);
            // Standing still drains 54 to 56 Heat a second.
            Assert.InRange((h[8] - h[9]) / 0.5, 54, 56);
            for (int i = 0; i < s.Length; i++)
            {
                float before = i > 0 ? h[i - 1] : 0f;
                // Each sound plays only in the status where Heat first crosses its mark, 50 or
                // 100.
                Assert.Equal(before < 50 && h[i] >= 50, s[i].Contains("Play_mage_m1_cast_fire"));
                Assert.Equal(before < 100 && h[i] >= 100, s[i].Contains("Play_item_proc_crit_cooldown"));
                // There is one buff stack per full 10 Heat and none under 10, so 47.3 Heat shows
                // x4.
                Assert.Equal(h[i] >= 10 ? "x" + (int)(h[i] / 10) : "", Get(s[i], "bdCinderwakeHeat (x\\d+)"));
                // The aura comes at 50 Heat and stays: 8 a second at 50, 48 at 100, none under 50.
                var rate = Game.All(s[i], "CW_Embers on CinderwakeBody\\S* rate ([\\d.]+)");
                // The aura line appears once Heat has reached 50, and it stays, at rate 0, after
                // Heat drops below 50.
                Assert.Equal(h.Take(i + 1).Any(x => x >= 50) ? 1 : 0, rate.Length);
                if (rate.Length > 0) Assert.Equal(h[i] >= 50 ? 8 + 0.8 * (h[i] - 50) : 0, rate[0], 0.1);
            }
        }

        [Fact]
        public void HeatBarLabelsValueAndPickupFade()
        {
            var game = new Game();
            // The statuses come at 3, 5.7 and 11.7 s of sprinting, then 0.3, 4.3 and 5.0 s after
            // the Syringe pickup.
            var s = Out(game.Play(Run + "spawn CinderwakeMonsterMaster -60 0\nmove 0 1\nhold sprint\nwait 3\nstatus\nwait 2.7\nstatus\n"
                + "wait 6\nstatus\ngive Syringe\nwait 0.3\nstatus\nwait 4\nstatus\nwait 0.7\nstatus\n"), "status");
            // Near the bottom of the 1080-high screen; one bar (the player's, with its shadow); the rounded value.
            Assert.Equal(new[] { "HEAT", "HEAT  ·  BURNING", "HEAT  ·  MAX" }, s.Take(3).Select(b => Get(b, "gui label \\(\\d+,8\\d\\d,.* a=1.00 \"(HEAT.*)\"")));
            Assert.All(s.Take(3), b => Assert.Equal(2, Regex.Matches(b, "\"HEAT").Count));
            Assert.All(s.Take(3), b => Assert.Contains("a=1.00 \"" + Heat(b).ToString("0") + "\"", b));
            // The lookahead takes the last HEAT label of a block: it is faded to 0.15 twice after
            // the pickup and back to full alpha at 5.0 s.
            Assert.Equal(new[] { "0.15", "0.15", "1.00" }, s.Skip(3).Select(b => Get(b, "a=(\\S+) \"HEAT.*\"\n(?!.*HEAT)")));

            File.WriteAllText(game.Config, "[HUD]\nShowHeatBar = false\n");
            Assert.DoesNotContain("\"HEAT", game.Play(Run + "wait 0.5\nstatus\n"));
        }

        [Fact]
        public void AnimationDriverAndFootsteps()
        {
            var game = new Game();
            var s = Out(game.Play(Run + "spawn LemurianMaster 0 4\nhold primary\nwait 0.45\nstatus\nwait 1.6\nrelease primary\nstatus\n"
                + "press secondary\nwait 1.5\nstatus\npress utility\nwait 1\nstatus\npress jump\nwait 0.2\npress jump\nwait 0.3\nstatus\n"
                + "wait 2\nstatus\nmove 0 1\nwait 1\nstatus\nmove 0 0\npress special\nwait 1\nstatus\n"), "status");
            // The trigger order across the eight statuses is three lash steps at speed 0 and then
            // 1, dive and landing, dash, jump and bonus jump, landing, nothing while walking, and
            // supernova.
            Assert.Matches("^lash1 .*speed 0\\)\\|lash2, lash3 .*speed 1\\)\\|dive, diveland \\(.*\\|dash \\(.*\\|jump, bonusjump \\(.*\\|land \\(.*\\| \\(.*\\|supernova \\(", Anim(s));
            Assert.Contains("Play_char_land", s[5]);
            // Walking plays footsteps.
            Assert.Matches("sounds: Play_player_footstep.*\neffects: \nvfx: .*CW_Burst", s[6]);

            // Every slot uses its second variant, and the last status follows a Brother spawned
            // next to the player.
            s = Out(game.Play("select Cinderwake\nskill primary 1\nskill secondary 1\nskill utility 1\nskill special 1\nrun rainstorm\n"
                + "spawn LemurianMaster 0 8\npress primary\nwait 0.3\nstatus\npress secondary\nwait 1.5\nstatus\npress utility\nwait 1\n"
                + "press utility\nwait 1\nstatus\npress special\nwait 1\nstatus\nwait 8\nspawn BrotherMaster 0 12.5\nwait 5\nstatus\n"), "status");
            Assert.Matches("^cast \\(.*\\|grapple \\(.*\\|plant, dash \\(.*\\|ignite \\(.*\\|death \\(", Anim(s));
            Assert.Matches("Play_mage_R_end\neffects: \nvfx: .*CW_Burst, CW_Flash", s[4]);
        }

        [Fact]
        public void AimBendHoldsFrameAfterFrame()
        {
            // Aiming 40 degrees up tilts the chest 14 degrees and the head 14 more, every frame alike.
            var m = Out(new Game().Play(Run + "aim 0 0.6428 0.766\nwait 0.5\nmodel\nwait 1\nmodel\n"), "model");
            // The aim vector (0, 0.6428, 0.766) points 40 degrees above the horizon, since sin 40
            // = 0.6428 and cos 40 = 0.766, and both model dumps must show the same rotations.
            Assert.All(m, b => Assert.Matches(" Chest [^\n]* rot \\(-14\\.0, 0\\.0, 0\\.0\\)\n(.*\n)* +Head [^\n]* rot \\(-14\\.0, 0\\.0, 0\\.0\\)", b));
        }
    }
}
