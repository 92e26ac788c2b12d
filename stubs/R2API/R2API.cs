// Stand-in for R2API: LanguageAPI, PrefabAPI, ContentAddition, the network attribute and its plug-ins.
using System;
using BepInEx;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    [BepInPlugin("com.bepis.r2api", "R2API", "5.0.0")]
    public class R2APIPlugin : BaseUnityPlugin { }

    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("com.bepis.r2api.prefab", "R2API.Prefab", "5.0.0")]
    public class PrefabPlugin : BaseUnityPlugin { }

    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("com.bepis.r2api.language", "R2API.Language", "5.0.0")]
    public class LanguagePlugin : BaseUnityPlugin { }

    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("com.bepis.r2api.content_management", "R2API.ContentManagement", "5.0.0")]
    public class ContentManagementPlugin : BaseUnityPlugin { }

    public static class LanguageAPI
    {
        public static void Add(string token, string text) => Language.Add(token, text);
    }

    public static class PrefabAPI
    {
        // The clone lives under the engine's inactive prefab holder, like a prefab.
        public static GameObject InstantiateClone(GameObject g, string name, bool registerNetwork)
        {
            // registerNetwork is ignored here, unlike R2API, which gives the clone a network
            // identity and registers it when the flag is true.
            var clone = UnityEngine.Object.Instantiate(g, Host.PrefabHolder.transform);
            clone.name = name;
            return clone;
        }
    }

    public static class ContentAddition
    {
        /// <summary>
        /// Registers the content at once and always returns true, unlike R2API, which collects it
        /// into the mod's content pack and returns false for content it rejects.
        /// </summary>
        private static bool Add(Action register)
        {
            register();
            return true;
        }

        public static bool AddBuffDef(BuffDef buffDef) => Add(() => BuffCatalog.Register(buffDef));
        public static bool AddSkillDef(SkillDef skillDef) => Add(() => SkillCatalog.Register(skillDef));
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(() => SkillCatalog.RegisterFamily(skillFamily));
        public static bool AddBody(GameObject bodyPrefab) => Add(() => BodyCatalog.Register(bodyPrefab));
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(() => SurvivorCatalog.Register(survivorDef));
        public static bool AddMaster(GameObject masterPrefab) => Add(() => MasterCatalog.Register(masterPrefab));
        public static bool AddUnlockableDef(UnlockableDef unlockableDef) => Add(() => UnlockableCatalog.Register(unlockableDef));

        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = Add(() => EntityStateCatalog.Register(typeof(T)));
            return new SerializableEntityStateType(typeof(T));
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}
