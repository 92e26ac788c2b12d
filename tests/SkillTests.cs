/*
 * Runs the example game once per script through Game.Play: each script picks a loadout, starts a
 * run, spawns enemies at given positions, presses or holds skill keys between waits, and asks for
 * status blocks. Play splits the printed output at each "== t=" header, so s[0] is everything
 * before the first status and s[i] is the i-th status. The helpers pull numbers from a block by
 * regex, and each test checks hp drops, Heat, positions, cooldown lines and buff names against the
 * Tuning defaults. Every call to Play builds a fresh Game folder, so tests share no state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Xunit.Assert;

namespace Tests
{
    // Skills used from their keys on spawned enemies. Damage 12 (190% = 22.8); Lemurian 80 hp, 1 hp/s regen.
    public class SkillTests
    {
        /// <summary>
        /// Each pattern captures one number: Hp an enemy's health, Me the player body's health,
        /// Heat the Heat value, and Y and Z the second and third coordinates of pos. L is the spawn
        /// command, which the scripts complete with two coordinates.
        /// </summary>
        const string Hp = @"enemy \S+ hp ([\d.]+)", Me = @"CinderwakeBody\S+ hp ([\d.]+)", Heat = @" heat ([\d.]+)",
            Y = @"pos \([^,]+, ([^,]+), [^)]+\) heat", Z = @", ([-\d.]+)\) heat", L = "spawn LemurianMaster ";

        // The output split at each status.
        static string[] Play(string picks, string script) =>
            new Game().Play("select Cinderwake\n" + picks + "run rainstorm\n" + script).Split("== t=");

        /// <summary>
        /// The last match wins, so a block that prints several values yields the one printed last.
        /// Last() throws when nothing matches, which fails the test.
        /// </summary>
        static float N(string s, string re) => Game.All(s, re).Last();

        /// <summary>
        /// Counts sound or effect names, such as the bolt sound, within a block.
        /// </summary>
        static int Count(string s, string what) => Regex.Matches(s, what).Count;

        // The newest enemy's hp drops over 5.
        static float[] Drops(string[] s)
        {
            // Skip(1) drops the output before the first status, leaving one hp reading per status.
            var hp = s.Skip(1).Select(b => N(b, Hp)).ToArray();
            // Keeps only rounded falls over 5, so regen (a rise) and small ticks vanish. For
            // readings 80, 79.5, 43.5 the first step is dropped and 36 is kept.
            return hp.Zip(hp.Skip(1), (a, b) => (float)Math.Round(a - b)).Where(d => d > 5).ToArray();
        }

        // Held: swings 0, 1, 2 (heavy, 28.8, igniting though cold), 0; +1.8 Heat a swing.
        [Fact]
        public void FlickerStrikes()
        {
            // The waits put one status after each swing, so s[1] to s[4] hold one swing each.
            var s = Play("", L + "0 6\nhold primary\nwait 0.45\nstatus\nwait 0.62\nstatus\nwait 0.8\nstatus\nwait 0.62\nstatus\n");
            Equal(1.8f, N(s[1], Heat), 0.05f);
            // 1.9 x 12 damage is 22.8 off the Lemurian's 80 hp.
            Equal(22.8f, 80 - N(s[1], Hp), 0.5f);
            Equal(22.8f, N(s[1], Hp) - N(s[2], Hp), 1f);
            // The third swing uses the finisher coefficient: 2.4 x 12 = 28.8.
            Equal(28.8f, N(s[2], Hp) - N(s[3], Hp), 1f);
            DoesNotContain("OnFire", s[2]);
            Contains("bdOnFire", s[3]);
            // The swing sounds across all blocks give the combo order.
            Equal("sword sword m1_hard sword", string.Join(" ", Regex.Matches(string.Concat(s.Skip(1)), "merc_(sword|m1_hard)_sw").Select(m => m.Groups[1].Value)));
            // At Heat 100 (Stolen Heart) the first swing ignites.
            Contains("bdOnFire", Play("skill special 1\n", L + "0 4\npress special\nwait 0.9\nhold primary\nwait 0.45\nstatus\n")[1]);
        }

        // 15 a bolt; 6 in 2 s at Heat 0, 9 at 100 (igniting); none past 90 m; held fire spreads, far bolts miss.
        [Fact]
        public void WispBolts()
        {
            // The blocks are: one tap, a 2 s hold, a tap at an enemy 97 m away, a 2 s hold at it,
            // then a 2 s hold after Stolen Heart.
            var s = Play("skill primary 1\nskill special 1\n", L + "0 20\npress primary\nwait 0.3\nstatus\nhold primary\nwait 2\nstatus\n"
                + "release primary\nwait 1\n" + L + "0 97\nwait 0.5\npress primary\nwait 0.5\nstatus\nwait 0.5\nhold primary\nwait 2\nstatus\n"
                + "release primary\npress special\nwait 1\nhold primary\nwait 2\nstatus\n");
            const string bolt = "m1_shoot";
            // 1.25 x 12 = 15.
            Equal(15f, 80 - N(s[1], Hp), 0.5f);
            InRange(Count(s[2], bolt), 6, 7);
            // The far Lemurian stays at full hp because it is out of range.
            Equal(80f, N(s[3], Hp));
            // At least one impact, but at least two fewer than the bolts fired, because the spread
            // makes far bolts miss.
            InRange(Count(s[4], "OmniImpact"), 1, Count(s[4], bolt) - 2);
            InRange(Count(s[5], bolt), 9, 10);
            Contains("bdOnFire", s[5]);
        }

        // A grounded start hops; aimed up it still dives down; the blast (60) gives +12 Heat on a hit.
        [Fact]
        public void CometDive()
        {
            // Aiming up and forward checks the hop after 0.1 s and the landing after 0.6 s; the
            // later press aims level.
            var s = Play("", L + "0 40\naim 0 1 1\npress secondary\nwait 0.1\nstatus\nwait 0.5\nstatus\n"
                + "wait 5\naim 0 0 1\npress secondary\nwait 0.5\nstatus\n");
            InRange(N(s[1], Y), 1f, 4f);
            Matches(@"CometDive stock 0/1 cooldown 4\.9", s[1]);
            Equal(0f, N(s[2], Y));
            Equal(80f, N(s[2], Hp));
            InRange(N(s[2], Heat), 0f, 3f);
            // 5 x 12 = 60.
            Equal(60f, 80 - N(s[3], Hp), 0.5f);
            InRange(N(s[3], Heat), 12f, 15f);
        }

        // At nothing it ends after 0.25 s; at the ground it pulls; at a Lemurian it pulls in and slams (48).
        [Fact]
        public void EmberGrapple()
        {
            // The first press aims straight up at nothing, the second at the ground along +x, and
            // the third at a Lemurian.
            var s = Play("skill secondary 1\n", "aim 0 1 0\npress secondary\nwait 0.2\nstatus\nwait 0.1\nstatus\nwait 6\naim 1 -0.1 0\n"
                + "press secondary\nwait 0.8\nstatus\nwait 6\n" + L + "15 30\naim 0 0 1\npress secondary\nwait 0.6\nstatus\n");
            Contains("Body: EmberGrapple", s[1]);
            Contains("Body: GenericCharacterMain", s[2]);
            Matches(@"Grapple stock 0/1 cooldown 5\.7", s[2]);
            // The pull toward the ground moves him 8 to 16 m along x.
            InRange(N(s[3], @"pos \(([-\d.]+),"), 8f, 16f);
            // 4 x 12 = 48.
            Equal(48f, 80 - N(s[4], Hp), 0.5f);
            Contains("bdOnFire", s[4]);
        }

        // An invulnerable dash of 1.82 x 8.5 m hitting for 36, WhipBoost, +6 Heat; the trail burns for 4 s.
        [Fact]
        public void FlameWake()
        {
            // Five statuses about a frame apart during the dash catch the hit in one of s[1] to
            // s[5].
            var s = Play("", L + "0 8\npress utility\nwait 0.25\n" + Game.Every("0.0166", 5)
                + "wait 1\n" + L + "0 8\nwait 0.5\nstatus\nwait 0.5\nstatus\nwait 2.5\n" + L + "0 8\nwait 1\nstatus\n"
                + "aim 0 1 0\npress utility\nwait 0.3\nstatus\n");
            Contains("bdHiddenInvincibility", s[1]);
            // 3 x 12 = 36; Take(6) includes s[0], which Drops skips.
            Equal(36f, Drops(s.Take(6).ToArray())[0]);
            InRange(Game.All(string.Concat(s.Take(6)), Heat).Max(), 6f, 6.5f);
            // 11.05 is 1.3 x 8.5, the WhipBoost speed.
            Contains("speed 11.05", s[6]);
            // The dash covers about 1.82 x 8.5 = 15.5 m.
            Equal(15.5f, N(s[6], Z), 1.5f);
            Matches(@"Wake stock 1/2 cooldown 2\.1", s[6]);
            Contains("bdOnFire", s[6]);
            InRange(N(s[7], Hp), 1f, N(s[6], Hp) - 5);
            // A Lemurian spawned after the trail's 4 s ends stays at 80.
            Equal(80f, N(s[8], Hp));
            InRange(N(s[9], Y), 10f, 20f);
        }

        // Set (stock back), gone after 10 s; used within 10 s it returns him: 48 at both ends, +10 hp, +9 Heat.
        [Fact]
        public void ShrineLantern()
        {
            // The first lantern lapses during the 10.5 s of waiting, so the second press sets a
            // new one; walking away and pressing again returns him to it.
            var s = Play("skill utility 1\n", "press utility\nmove 0 1\nwait 2\nmove 0 0\nwait 8.5\npress utility\nwait 0.4\nstatus\n"
                + L + "0 37\nmove 0 1\nwait 2\nmove 0 0\nwait 1.5\nstatus\n" + L + "0 14\npress utility\nwait 0.1\nstatus\n");
            InRange(N(s[1], Z), 12f, 17f);
            Matches("Anchor stock 1/1", s[1]);
            Equal(N(s[1], Z), N(s[3], Z), 0.1f);
            // The 10% mend equals 10 hp, so max health here is 100.
            Equal(10f, N(s[3], Me) - N(s[2], Me), 0.3f);
            InRange(N(s[3], Heat), 9f, 10.5f);
            // 4 x 12 = 48, dealt to one Lemurian at each end of the return.
            Equal(new[] { 48.0, 48.0 }, Game.All(s[3], Hp).Select(h => Math.Round(80 - h)));
            Equal(2, Count(s[3], "bdOnFire"));
            Matches(@"Anchor stock 0/1 cooldown 6\.9", s[3]);
        }

        // Through Mithrix (armor 20: x0.833): a 300% hit (30), then 600% (60) at 0 Heat or 1500% (150) at 100.
        [Fact]
        public void SupernovaRun()
        {
            // The second pass sprints for 12 s first so that the blast reaches its maximum.
            foreach (var (warm, blast) in new[] { ("", 60f), ("hold sprint\nmove 1 0\nwait 6\nmove -1 0\nwait 6\nmove 0 0\nrelease sprint\n", 150f) })
            {
                // 42 statuses 0.1 s apart span the 4 s run and its end.
                var s = Play("", warm + "spawn BrotherMaster 0 80\npress special\n" + Game.Every("0.1", 42));
                InRange(N(s[1], Heat), 0f, 1f);
                Contains("bdHiddenInvincibility", s[39]);
                Contains("model hidden: True", s[39]);
                Contains("model hidden: False", s[42]);
                Matches(@"novaRun stock 0/1 cooldown 11\.9", s[1]);
                // Mithrix's armor 20 scales damage by 100/120: 36 becomes 30, 72 becomes 60 and
                // 180 becomes 150.
                Equal(new[] { 30f, blast }, Drops(s).Take(2));
            }
        }

        // 8 s: Heat 100 even standing, x1.3 speed, +2 hp/s over regen, trails that burn a chaser.
        [Fact]
        public void StolenHeart()
        {
            var s = Play("skill special 1\n", L + "0 4\nwait 2.5\npress special\nwait 0.5\nstatus\n"
                + "hold sprint\nmove 1 0\nwait 1\nstatus\nwait 1\nstatus\nwait 6\nstatus\n");
            // Heat reads 100 while he stands at the origin, and the speed shows the whip boost.
            Contains("(0.0, 0.0, 0.0) heat 100.0 grounded jumps 0 speed 11.05", s[1]);
            Matches(@"Wildfire stock 0/1 cooldown 15\.5", s[1]);
            Contains("bdOnFire", s[2]);
            // He gains 3 hp over the second between the two statuses.
            Equal(3f, N(s[3], Me) - N(s[2], Me), 0.2f);
            Contains("bdCinderwakeWildfire", s[3]);
            // The buff is gone once the 8 s have passed.
            DoesNotContain("bdCinderwakeWildfire", s[4]);
            Contains("speed 13.18", s[4]);
        }

        [Fact]
        public void SkillNamesAndDescriptionsResolveWithTheSettingsNumbers()
        {
            // Picks both variants of each slot; with no status in the script, all the "picked"
            // lines are in block 0.
            var o = Play(string.Concat(new[] { "primary", "secondary", "utility", "special" }.Select(k => $"skill {k} 0\nskill {k} 1\n")), "")[0];
            foreach (var re in new[] { "Flicker Strikes: .*190%.*240%", "Wisp Bolts: .*125%.*35% faster", "Comet Dive: .*500%", "Ember Grapple: .*400%",
                "Flame Wake: .*300%.*2 charges", "Shrine Lantern: .*10 seconds.*400%.*10% of your max", "Supernova Run: .*4 seconds.*300%.*600%-1500%",
                "Stolen Heart: .*8 seconds.*heal 2% of" })
                Matches("picked: " + re, o);
        }
    }
}
