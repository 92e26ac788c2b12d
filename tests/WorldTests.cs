/*
 * Checks the plug-in's effects on the game world: Mithrix's lines to Cinderwake, the monster
 * variant, and the model that replaces the Mercenary's on the body and on the character select
 * display. The Mithrix test prints a status every tenth of a second with Ticks and splits the
 * output into those blocks. At then turns each kind of line into the block indices, and so the
 * times, at which it appears. The model tests read the hierarchy printed by the model command and
 * the game log.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        // One status every 0.1 s: block i of the output is the status at 0.1 * i s after the first one.
        static string Ticks(int n) => Game.Every("0.1", n);

        /// <summary>
        /// Returns the indices of the blocks that match the pattern, in ascending order.
        /// </summary>
        static int[] At(string[] blocks, string pattern) =>
            Enumerable.Range(0, blocks.Length).Where(i => Regex.IsMatch(blocks[i], pattern)).ToArray();


        [Fact]
        public void MithrixSpeaksToCinderwakeAndStartsOverEachStage()
        {
            // Blocks 0-49 and 50-89 follow two spawns, 90-139 the new stage, 140-219 two hurt
            // spawns fought with the whip at 500%, and 220-289 a Brother next to the player.
            var output = new Game("[Balance]\nFlickerStrikesDamage = 500\n").Play("select Cinderwake\nrun rainstorm\nstatus\n"
                + "spawn BrotherMaster 0 300\n" + Ticks(50) + "spawn BrotherMaster 0 300\n" + Ticks(40)
                + "stage moon2\nspawn BrotherMaster 0 300\n" + Ticks(50)
                + "spawn BrotherHurtMaster 0 4\nhold primary\n" + Ticks(40) + "spawn BrotherHurtMaster 0 4\n" + Ticks(40)
                + "release primary\nspawn BrotherMaster 0 4\n" + Ticks(70));
            var b = output.Split("== t=").Skip(1).ToArray();
            var meet = At(b, "Mithrix: (Vestra's fire|A Keeper of|Thief of)");
            var back = At(b, "Mithrix: (Your flame gutters|Run, little|How much of you)");
            Assert.Equal(2, meet.Length);
            // The first meeting comes 4.5 s after the first spawn, and the second spawn at block
            // 50 brings no new meeting line.
            Assert.InRange(meet[0], 45, 46);
            // After the stage change at block 90, the meeting comes again 4.5 s later, at block
            // 135.
            Assert.InRange(meet[1], 135, 136);
            Assert.Equal(2, back.Length);
            Assert.InRange(back[0], 85, 86);
            Assert.InRange(back[1], 255, 256);
            Assert.Single(At(b, "Mithrix: (I take what|Your world died)"));
            Assert.Single(At(b, "Mithrix: (Go then|That fire was never)"));
            // This is the first block where the player's hp reads 0.
            var death = At(b, @"CinderwakeBody\(Clone\) hp 0\.0/")[0];
            // The death line comes 1.1 to 1.3 s after the player dies.
            Assert.InRange(Assert.Single(At(b, "Mithrix: (Return to ash|Vestra is dark|The flame outlives)")) - death, 11, 13);
            var chat = Regex.Matches(output, "^chat: .*$", RegexOptions.Multiline);
            // Two meetings, two returns and one each of the three other kinds make 7 chat lines.
            Assert.Equal(7, chat.Count);
            Assert.All(chat, c => Assert.Matches(@"^chat: <color=#c6d5ff><size=120%>Mithrix: [^<]+</size></color>$", c.Value));

            // When the player is the Merc, Mithrix kills them without a word.
            output = new Game().Play("select Merc\nrun rainstorm\nspawn BrotherMaster 0 4\nspawn BrotherHurtMaster 0 4\nwait 3\nstatus\nwait 5\nstatus\n");
            Assert.Contains("MercBody(Clone) hp 0.0/", output);
            Assert.DoesNotContain("chat:", output);
        }

        [Fact]
        public void MonsterVariantIsACinderwakeThatHuntsThePlayer()
        {
            var output = new Game().Play("select Merc\nrun rainstorm\nspawn CinderwakeMonsterMaster 0 10\nwait 2\nstatus\n");
            Assert.Contains("spawned CinderwakeBody(Clone)", output);
            // Spawned 10 m away, the variant is within 3 m of the player after 2 s.
            var z = Regex.Match(output, @"enemy CinderwakeBody\(Clone\) hp \S+ pos \(0\.0, 0\.0, ([\d.]+)\)").Groups[1].Value;
            Assert.InRange(float.Parse(z, CultureInfo.InvariantCulture), 0f, 3f);
            // The Merc's hit points read something other than 110.0, and the hit sound has played.
            Assert.Matches(@"MercBody\(Clone\) hp (?!110\.0)", output);
            Assert.Contains("Play_bandit2_m2_impact", output);
        }

        [Fact]
        public void ModelReplacesTheMercenaryOnBodyAndDisplay()
        {
            var game = new Game();
            // Part 0 is the character select display, and part 1 is the run's body.
            var parts = game.Play("select Cinderwake\nmodel\nrun rainstorm\nmodel\n").Split("> run rainstorm");
            foreach (var (part, body) in new[] { (parts[0], false), (parts[1], true) })
            {
                Assert.Contains("\n  mdlCinderwake scale 1.25 pos (0.0, 0.0, 0.0) rot ", part);
                Assert.Contains("SK_KEEPER_Lantern (inactive)", part);
                Assert.Matches(@"MercMesh [^\n]*\[SkinnedMeshRenderer off", part);
                Assert.Matches(@"MercScarf [^\n]*\[MeshRenderer off", part);
                Assert.Matches(@"MercSwordTrail [^\n]*\[TrailRenderer\]", part);
                Assert.Matches(@"MercSwordAura [^\n]*\[ParticleSystemRenderer\]", part);
                // Every skinned mesh under mdlCinderwake, inactive or not, must have a
                // rendererInfo, in the same order.
                var skinned = Regex.Matches(part.Substring(part.IndexOf("  mdlCinderwake")), @"(\S+)( \(inactive\))? scale [^\n]*\[SkinnedMeshRenderer");
                var infos = Regex.Matches(part, @"rendererInfo (\S+) \S+ shadows (\w+)");
                Assert.Equal(skinned.Select(m => m.Groups[1].Value), infos.Select(m => m.Groups[1].Value));
                // Only these three cast no shadow.
                Assert.Equal(new[] { "Body_Emissive", "Body_Blade", "Body_CloakRunes" },
                    infos.Where(m => m.Groups[2].Value == "Off").Select(m => m.Groups[1].Value));
                Assert.Matches(@"Body_Emissive [^\n]*Hopoo Games/Deferred/Standard [^\n]*empower 3\]", part);
                // The whip trail and embers hang on the Whip.8 bone of the body, never of the
                // display.
                Assert.Equal(body, Regex.IsMatch(part, @"Whip\.8 [^\n]*\n +CinderwakeTrail [^\n]*\[TrailRenderer[^\n]*\n +CW_Embers [^\n]*\[ParticleSystemRenderer"));
            }
            // MapBone: every locator name with a bone of ours, by side and part; Root and Base have none.
            Assert.Contains("Item display anchors: Pelvis->Hips  Stomach->Spine  Chest->Chest  Head->Head  UpperArmL->UpperArm.L  "
                + "LowerArmL->LowerArm.L  HandL->Hand.L  UpperArmR->UpperArm.R  LowerArmR->LowerArm.R  HandR->Hand.R  ThighL->UpperLeg.L  "
                + "CalfL->LowerLeg.L  FootL->Foot.L  ThighR->UpperLeg.R  CalfR->LowerLeg.R  FootR->Foot.R  Sword->Hand.R  MuzzleSword->Hand.R  (18 mapped)", game.Log);
            Assert.Matches(@"\n +Hand\.L [^\n]*\n +CW_Anchor_HandL ", parts[1]);
            Assert.DoesNotContain("Base model hierarchy", game.Log);
        }

        [Fact]
        public void ModelSettingsScaleRaiseKeepShadersDumpAndSkipAnchors()
        {
            var game = new Game("[Model]\nScale = 2\nYOffset = 0.5\nUseHopooShader = false\n[Debug]\nDumpMercHierarchy = true\n[Visuals]\nItemDisplaysOnModel = false\n");
            var output = game.Play("select Cinderwake\nmodel\nrun rainstorm\nmodel\n");
            // Scale 2 times 1.25 gives 2.5, raised by 0.5, on the display and the body alike.
            Assert.Equal(2, Regex.Matches(output, @"\n  mdlCinderwake scale 2\.5 pos \(0\.0, 0\.5, 0\.0\) rot ").Count);
            Assert.Matches(@"Body_Emissive [^\n]*matCinderwakeEmissive Standard color", output);
            // With UseHopooShader false, the materials keep the Standard shader.
            Assert.DoesNotMatch("matCinderwake[A-Za-z]+ Hopoo", output);
            Assert.DoesNotContain("CW_Anchor_", output);
            Assert.DoesNotContain("Item display anchors", game.Log);
            // Captures the dumped lines up to the first empty line or the end of the log.
            var dump = Regex.Match(game.Log, @"Base model hierarchy:\n((?:.+\n)+)").Groups[1].Value;
            Assert.StartsWith("mdlMerc\n  MercArmature\n    ROOT\n      base\n        pelvis\n", dump);
            Assert.Contains("\n  MercMesh\n", dump);
            Assert.DoesNotContain("Cinderwake", dump);
        }
    }
}
