// Stand-in for Risk of Rain 2 (RoR2): content definitions, catalogs, language, difficulties and the vanilla content lists; plain rules, not the game.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }
    public enum TeamIndex { None = -1, Player, Monster }
    public enum DifficultyIndex { Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8 }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack, isDebuff;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public class DifficultyDef
    {
        public float scalingValue;
        public DifficultyDef(float scalingValue) { this.scalingValue = scalingValue; }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            static Buffs() { GameContent.Init(); }
            public static BuffDef HiddenInvincibility, WhipBoost, CloakSpeed, OnFire;
        }

        public static class Items
        {
            static Items() { GameContent.Init(); }
            public static ItemDef Syringe, Hoof;
        }

        public static class GameEndings
        {
            static GameEndings() { GameContent.Init(); }
            public static GameEndingDef MainEnding, ObliterationEnding, StandardLoss;
        }
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void Add(string token, string text) => strings[token] = text;

        public static string GetString(string token)
        {
            GameContent.Init();
            return token != null && strings.TryGetValue(token, out var s) ? s : token;
        }

        public static string GetStringFormatted(string token, params object[] args)
        {
            var s = GetString(token);
            try { return args == null || args.Length == 0 ? s : string.Format(s, args); }
            catch (FormatException) { return s; }
        }
    }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> bodies = new List<GameObject>();

        /// <summary>
        /// Indexes are given in call order, and a prefab whose name is already taken replaces the
        /// old one in its slot, unlike the game, which builds the body catalog once at start-up.
        /// </summary>
        public static BodyIndex Register(GameObject bodyPrefab)
        {
            GameContent.Init();
            int i = bodies.FindIndex(b => b.name == bodyPrefab.name);
            if (i < 0) { i = bodies.Count; bodies.Add(bodyPrefab); }
            else bodies[i] = bodyPrefab;
            var body = bodyPrefab.GetComponent<CharacterBody>();
            if (body != null) body.bodyIndex = (BodyIndex)i;
            return (BodyIndex)i;
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            GameContent.Init();
            return (BodyIndex)bodies.FindIndex(b => b.name == bodyName);
        }

        public static GameObject GetBodyPrefab(BodyIndex index)
        {
            GameContent.Init();
            return index >= 0 && (int)index < bodies.Count ? bodies[(int)index] : null;
        }

        public static string GetBodyName(BodyIndex index) { var p = GetBodyPrefab(index); return p != null ? p.name : null; }
    }

    public static class MasterCatalog
    {
        private static readonly List<GameObject> masters = new List<GameObject>();

        public static void Register(GameObject masterPrefab)
        {
            GameContent.Init();
            int i = masters.FindIndex(m => m.name == masterPrefab.name);
            if (i < 0) masters.Add(masterPrefab); else masters[i] = masterPrefab;
        }

        public static GameObject FindMasterPrefab(string masterName)
        {
            GameContent.Init();
            return masters.Find(m => m.name == masterName);
        }
    }

    public static class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();

        public static IEnumerable<SurvivorDef> allSurvivorDefs { get { GameContent.Init(); return survivors; } }

        public static void Register(SurvivorDef survivorDef)
        {
            GameContent.Init();
            survivors.RemoveAll(s => s.cachedName == survivorDef.cachedName);
            survivors.Add(survivorDef);
        }

        public static SurvivorDef FindSurvivorDef(string cachedName)
        {
            GameContent.Init();
            return survivors.Find(s => string.Equals(s.cachedName, cachedName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class SkillCatalog
    {
        /// <summary>
        /// Skills and families are neither stored nor indexed here, unlike the game's catalog, and
        /// the call does nothing beyond GameContent.Init.
        /// </summary>
        public static void Register(SkillDef skillDef) => GameContent.Init();

        public static void RegisterFamily(SkillFamily skillFamily) => GameContent.Init();
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffs = new List<BuffDef>();

        public static int buffCount => buffs.Count;

        public static void Register(BuffDef buffDef)
        {
            GameContent.Init();
            if (buffs.Contains(buffDef)) return;
            // A buff gets the next free index in registration order, unlike the game, which
            // assigns buff indexes once when it builds the catalog.
            buffDef.buffIndex = (BuffIndex)buffs.Count;
            buffs.Add(buffDef);
        }

        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < buffs.Count ? buffs[(int)index] : null;
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> items = new List<ItemDef>();

        public static void Register(ItemDef itemDef)
        {
            GameContent.Init();
            if (items.Contains(itemDef)) return;
            itemDef.itemIndex = (ItemIndex)items.Count;
            items.Add(itemDef);
        }

        public static ItemDef FindItemDef(string itemName)
        {
            GameContent.Init();
            return items.Find(i => string.Equals(i.name, itemName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class UnlockableCatalog
    {
        private static readonly Dictionary<string, UnlockableDef> unlockables = new Dictionary<string, UnlockableDef>();

        public static void Register(UnlockableDef unlockableDef)
        {
            GameContent.Init();
            unlockables[unlockableDef.cachedName] = unlockableDef;
        }

        public static UnlockableDef GetUnlockableDef(string name)
        {
            GameContent.Init();
            return name != null && unlockables.TryGetValue(name, out var d) ? d : null;
        }
    }

    public static class EntityStateCatalog
    {
        private static readonly HashSet<Type> states = new HashSet<Type>();

        public static IEnumerable<Type> allStateTypes => states;
        public static void Register(Type stateType) => states.Add(stateType);
        /// <summary>
        /// Creates the state through its default constructor only, unlike the game, which also
        /// applies the state's configured field values.
        /// </summary>
        public static EntityState InstantiateState(Type stateType) => stateType != null ? (EntityState)Activator.CreateInstance(stateType) : null;
        public static EntityState InstantiateState(SerializableEntityStateType stateType) => InstantiateState(stateType.stateType);
    }

    public static class DifficultyCatalog
    {
        // Index 11 is the stand-in's "Typhoon" (a modded difficulty in the game).
        private static readonly DifficultyDef[] defs =
        {
            new DifficultyDef(1f), new DifficultyDef(2f), new DifficultyDef(3f),
            new DifficultyDef(3f), new DifficultyDef(3f), new DifficultyDef(3f),
            new DifficultyDef(3f), new DifficultyDef(3f), new DifficultyDef(3f),
            new DifficultyDef(3f), new DifficultyDef(3f), new DifficultyDef(4f),
        };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
    }
}
