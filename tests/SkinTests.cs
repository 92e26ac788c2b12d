using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class SkinTests
    {

        // The line of the object NAME in a `model` print.
        static string Line(string model, string name) =>
            Regex.Match(model, "^ *" + Regex.Escape(name) + "( .*)?$", RegexOptions.Multiline).Value;

        // What each `skin N` answered: "picked" or "refused".
        static string[] Picks(string output, int skin) =>
            Regex.Matches(output, "^skin " + skin + @" .* (picked|refused)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        // The achievements each `end` listed, sorted.
        static string[] Granted(string output) =>
            Regex.Matches(output, "^achievements: (.*)$", RegexOptions.Multiline)
                .Select(m => string.Join(" ", m.Groups[1].Value.Split(", ", StringSplitOptions.RemoveEmptyEntries).OrderBy(a => a))).ToArray();

        [Fact]
        public void PickedSkinIsAppliedOnSpawn()
        {
            var spawn = "run rainstorm\nwait 0.1\nmodel\nend lose\n";
            var output = new Game("[Skins]\nUnlockAllSkins = true\n").Play("select Cinderwake\nskin 1\n" + spawn + "skin 4\n" + spawn + "skin 5\n" + spawn);
            Assert.Contains("skin 4 Consumed (icon) picked", output);
            var models = output.Split("> model");
            string keeper = models[1], consumed = models[2], heart = models[3];

            // KEEPER: each group recoloured from its palette, the hood hidden, its own SK_ part shown.
            foreach (var (part, color) in new[] { ("Body_Cloak", "0.851, 0.816, 0.725"), ("Body_Armor", "0.541, 0.416, 0.180"),
                ("Body_ArmorTrim", "0.820, 0.667, 0.322"), ("Body_Undersuit", "0.114, 0.165, 0.322") })
                Assert.Contains("_KEEPER Hopoo Games/Deferred/Standard color RGBA(" + color, Line(keeper, part));
            Assert.Contains("empower 3]", Line(keeper, "Body_Emissive"));
            Assert.Contains("(inactive)", Line(keeper, "Cinderwake_Hood"));
            Assert.DoesNotContain("(inactive)", Line(keeper, "Cinderwake_CloakLong"));
            Assert.DoesNotContain("(inactive)", Line(keeper, "SK_KEEPER_Lantern"));

            // CONSUMED: glow x1.8 on Emissive and Blade, every cloak part and the KEEPER part hidden,
            // embers on both shoulders and the chest (besides the whip's own).
            Assert.Contains("empower 5.4]", Line(consumed, "Body_Emissive"));
            Assert.Contains("empower 5.4]", Line(consumed, "Body_Blade"));
            foreach (var part in new[] { "Cinderwake_CloakLong", "Cinderwake_CloakRunes", "Cinderwake_Hood", "SK_KEEPER_Lantern" })
                Assert.Contains("(inactive)", Line(consumed, part));
            Assert.Equal(4, Regex.Matches(consumed, "CW_Embers").Count);

            // HEART: glow x1.5, the hood kept and the cloaks hidden, embers on the head.
            Assert.Contains("_HEART Hopoo Games/Deferred/Standard color RGBA(0.714, 0.776, 0.863", Line(heart, "Body_Armor"));
            Assert.Contains("empower 4.5]", Line(heart, "Body_Emissive"));
            Assert.DoesNotContain("(inactive)", Line(heart, "Cinderwake_Hood"));
            Assert.Contains("(inactive)", Line(heart, "Cinderwake_CloakLong"));
            Assert.Equal(2, Regex.Matches(heart, "CW_Embers").Count);
        }

        [Fact]
        public void LockedSkinIsRefusedUntilEarnedOrUnlockAllSkinsAtTheNextStart()
        {
            var game = new Game();
            var output = game.Play("select Cinderwake\nskin 3\nrun drizzle\nend win\nskin 3\nskin 5\n");
            Assert.Equal(new[] { "refused", "picked" }, Picks(output, 3));
            Assert.Equal(new[] { "refused" }, Picks(output, 5));

            File.WriteAllText(game.Config, File.ReadAllText(game.Config).Replace("UnlockAllSkins = false", "UnlockAllSkins = true"));
            Assert.Equal(new[] { "picked" }, Picks(game.Play("select Cinderwake\nskin 5\n"), 5));
        }

        // For Ilya: a win. Mastery: a win or obliteration on Monsoon or harder. Grand Mastery: on
        // Typhoon or Eclipse. Nothing for another survivor or a loss. `end` lists all granted so far.
        [Fact]
        public void RunEndAchievementsFollowDifficultyAndEnding()
        {
            var output = new Game().Play("select Merc\nrun eclipse8\nend win\nselect Cinderwake\nrun rainstorm\nend obliterate\nrun typhoon\nend lose\n"
                + "run monsoon\nend obliterate\nrun eclipse1\nend obliterate\nrun drizzle\nend win\nskin 3\nskin 4\nskin 5\n");
            Assert.Equal(new[] { "", "", "", "CinderwakeMastery", "CinderwakeGrandMastery CinderwakeMastery",
                "CinderwakeGrandMastery CinderwakeIlya CinderwakeMastery" }, Granted(output));
            Assert.Equal(new[] { "picked", "picked", "picked" }, new[] { 3, 4, 5 }.SelectMany(s => Picks(output, s)));

            output = new Game().Play("select Cinderwake\nrun typhoon\nend obliterate\n");
            Assert.Equal(new[] { "CinderwakeGrandMastery CinderwakeMastery" }, Granted(output));
        }

        // Max Heat reached at ~11 s; a 1 s stop at 40 s restarts the clock (max again ~44 s);
        // Stolen Heart at 95 s locks Heat until ~103 s and restarts it again: 60 s is at ~163 s.
        [Fact]
        public void KeeperOfTheFlameNeedsSixtySecondsAtMaxOutsideStolenHeart()
        {
            var output = new Game().Play("select Cinderwake\nskill special 1\nrun rainstorm\nhold sprint\nmove 1 0\nwait 20\nmove -1 0\nwait 20\n"
                + "move 0 0\nwait 1\nmove -1 0\nwait 19\nmove 1 0\nwait 35\nskin 1\npress special\nwait 8\nmove -1 0\nwait 56\nskin 1\nwait 5\nskin 1\nend lose\n");
            Assert.Equal(new[] { "refused", "refused", "picked" }, Picks(output, 1));
            Assert.Equal(new[] { "CinderwakeKeeper" }, Granted(output));
        }

        // Comet Dive straight down onto a Lemurian refreshes the jumps; a fresh one every other dive.
        [Fact]
        public void NeverStopMovingNeedsFiveRefreshesWithinTwelveSeconds()
        {
            string hit = "spawn LemurianMaster 0 3\npress secondary\nwait 1.2\n", again = "press secondary\nwait 1.2\n";
            var output = new Game("[Balance]\nCometDiveCooldown = 1\n").Play("select Cinderwake\nrun rainstorm\naim 0 -1 0\n" + hit + again + hit + again
                + "wait 9\n" + hit + "skin 2\nrun rainstorm\naim 0 -1 0\n" + hit + again + hit + again + hit + "skin 2\nend lose\n");
            Assert.Equal(new[] { "refused", "picked" }, Picks(output, 2));
            Assert.Equal(new[] { "CinderwakeWayfarer" }, Granted(output));
        }
    }
}
