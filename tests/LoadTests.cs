/*
 * Checks that the plug-in loads and registers its content, and how it reports or finds its asset
 * bundle. The first test starts the host and BepInEx's Chainloader in this process and then reads
 * the game catalogs directly. The other two drive a fresh Game through Play scripts and read its
 * output and log after moving, deleting or overwriting the bundle under game.Plugins. Every test
 * builds its own Game, so file changes made in one never reach another.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        // The one test that loads the plug-in in this process, as BepInEx does, to look into the catalogs.
        [Fact]
        public void LoadRegistersTheSurvivorAndItsContent()
        {
            var game = new Game();
            // The host is started on the game folder first, then the Chainloader is initialized on
            // it and only then started.
            Host.Start(game.Root);
            Chainloader.Initialize(game.Root);
            Chainloader.Start();

            Assert.Contains("[Cinderwake] Loaded.", game.Log);
            Assert.DoesNotContain("[Error", game.Log);
            var survivor = SurvivorCatalog.FindSurvivorDef("Cinderwake");
            Assert.Equal("CinderwakeBody", survivor.bodyPrefab.name);
            Assert.Equal("CinderwakeDisplay", survivor.displayPrefab.name);
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex("CinderwakeBody"));
            Assert.Equal("Cinderwake", Language.GetString("CINDERWAKE_NAME"));
            Assert.Equal(100f, survivor.bodyPrefab.GetComponent<CharacterBody>().baseMaxHealth);
            var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            // Each of the four skill slots must offer exactly two variants.
            foreach (var slot in new[] { SkillSlot.Primary, SkillSlot.Secondary, SkillSlot.Utility, SkillSlot.Special })
                Assert.Equal(2, skills.GetSkill(slot).skillFamily.variants.Length);
            var buffs = Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i).name);
            Assert.Contains("bdCinderwakeHeat", buffs);
            Assert.Contains("bdCinderwakeWildfire", buffs);
            // Exactly ten entity state types must live in the Cinderwake.SkillStates namespace.
            Assert.Equal(10, EntityStateCatalog.allStateTypes.Count(t => t.Namespace == "Cinderwake.SkillStates"));
            foreach (var id in new[] { "Keeper", "Wayfarer", "Ilya", "Mastery", "GrandMastery" })
                Assert.NotNull(UnlockableCatalog.GetUnlockableDef("Skins.Cinderwake." + id));
            Assert.NotNull(MasterCatalog.FindMasterPrefab("CinderwakeMonsterMaster"));
            foreach (var prefab in new[] { survivor.bodyPrefab, survivor.displayPrefab })
                Assert.Equal(6, prefab.GetComponentInChildren<ModelSkinController>(true).skins.Length);
        }

        [Fact]
        public void MissingOrBrokenBundleIsListedAndStopsBeforeTheBody()
        {
            var game = new Game();
            // With the bundle gone, the menu lists the file in a GUI box and no model is attached,
            // so selecting the survivor fails.
            File.Delete(Path.Combine(game.Plugins, "Cinderwake", "cinderwake"));
            var output = game.Play("menu\nselect Cinderwake\n");
            Assert.Contains("The file 'cinderwake' (asset bundle) is missing", output);
            Assert.Contains("gui box", output);
            Assert.DoesNotContain("Model attached", game.Log);
            Assert.Contains("Unknown survivor: Cinderwake", output);

            // Plain text under the bundle's name takes the other failure path: the file exists but
            // cannot be opened, and an error is logged.
            File.WriteAllText(Path.Combine(game.Plugins, "Cinderwake", "cinderwake"), "not a bundle");
            output = game.Play("menu\n");
            Assert.Contains("Could not open the asset bundle 'cinderwake'", output);
            Assert.Contains("[Error  :Cinderwake]", game.Log);
        }

        // The bundle is looked up in the plug-in's folder, its parent, and then anywhere under plugins.
        [Fact]
        public void BundleIsFoundInTheParentOrAnywhereUnderPlugins()
        {
            var game = new Game();
            var bundle = Path.Combine(game.Plugins, "Cinderwake", "cinderwake");
            // The bundle is moved into the plugins folder itself, the parent of the plug-in's
            // folder.
            File.Move(bundle, Path.Combine(game.Plugins, "cinderwake"));
            game.Play("");
            Assert.Contains("Asset bundle: " + Path.Combine(game.Plugins, "cinderwake"), game.Log);

            var nested = Path.Combine(game.Plugins, "Cinderwake-1", "Cinderwake-1", "cinderwake");
            Directory.CreateDirectory(Path.GetDirectoryName(nested));
            // Moving the parent copy leaves the nested one as the only bundle, so the log proves
            // the search under plugins, two levels down in a differently named folder.
            File.Move(Path.Combine(game.Plugins, "cinderwake"), nested);
            game.Play("");
            Assert.Contains("Asset bundle: " + nested, game.Log);
            Assert.Contains("[Cinderwake] Loaded.", game.Log);
        }
    }
}
