// Stand-in for Risk of Rain 2 (RoR2, UnityEngine.AddressableAssets): the game's own assets (Mercenary, Lemurian, Mithrix, effects, HGStandard) served by Addressables; plain rules, not the game.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    // Built once, on the first use of any catalog or asset; every prefab lives under the dormant Host.PrefabHolder.
    internal static class GameContent
    {
        private static bool done;
        private static readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
        private static Shader hgStandard;

        // bone, parent bone, local position, child locator name
        private static readonly (string, string, Vector3, string)[] Skeleton =
        {
            ("ROOT", null, Vector3.zero, "Root"),
            ("base", "ROOT", new Vector3(0f, 0.9f, 0f), "Base"),
            ("pelvis", "base", Vector3.zero, "Pelvis"),
            ("stomach", "base", new Vector3(0f, 0.2f, 0f), "Stomach"),
            ("chest", "stomach", new Vector3(0f, 0.3f, 0f), "Chest"),
            ("neck", "chest", new Vector3(0f, 0.3f, 0f), null),
            ("head", "neck", new Vector3(0f, 0.15f, 0f), "Head"),
            ("upper_arm.l", "chest", new Vector3(-0.25f, 0.2f, 0f), "UpperArmL"),
            ("lower_arm.l", "upper_arm.l", new Vector3(-0.3f, 0f, 0f), "LowerArmL"),
            ("hand.l", "lower_arm.l", new Vector3(-0.25f, 0f, 0f), "HandL"),
            ("upper_arm.r", "chest", new Vector3(0.25f, 0.2f, 0f), "UpperArmR"),
            ("lower_arm.r", "upper_arm.r", new Vector3(0.3f, 0f, 0f), "LowerArmR"),
            ("hand.r", "lower_arm.r", new Vector3(0.25f, 0f, 0f), "HandR"),
            ("thigh.l", "pelvis", new Vector3(-0.12f, -0.05f, 0f), "ThighL"),
            ("calf.l", "thigh.l", new Vector3(0f, -0.42f, 0f), "CalfL"),
            ("foot.l", "calf.l", new Vector3(0f, -0.4f, 0.05f), "FootL"),
            ("thigh.r", "pelvis", new Vector3(0.12f, -0.05f, 0f), "ThighR"),
            ("calf.r", "thigh.r", new Vector3(0f, -0.42f, 0f), "CalfR"),
            ("foot.r", "calf.r", new Vector3(0f, -0.4f, 0.05f), "FootR"),
            ("SwordBase", "hand.r", new Vector3(0f, 0f, 0.1f), "Sword"),
            ("MuzzleSword", "SwordBase", new Vector3(0f, 0f, 0.9f), "MuzzleSword"),
        };

        internal static UnityEngine.Object Find(string key)
        {
            Init();
            return key != null && assets.TryGetValue(key, out var o) ? o : null;
        }

        public static void Init()
        {
            if (done) return;
            done = true;
            AddTokens();
            RoR2Content.Buffs.HiddenInvincibility = Buff("bdHiddenInvincibility");
            RoR2Content.Buffs.WhipBoost = Buff("bdWhipBoost");
            RoR2Content.Buffs.CloakSpeed = Buff("bdCloakSpeed");
            RoR2Content.Buffs.OnFire = Buff("bdOnFire");
            RoR2Content.Items.Syringe = Item("Syringe");
            RoR2Content.Items.Hoof = Item("Hoof");
            RoR2Content.GameEndings.MainEnding = Ending("MainEnding", true);
            RoR2Content.GameEndings.ObliterationEnding = Ending("ObliterationEnding", false);
            RoR2Content.GameEndings.StandardLoss = Ending("StandardLoss", false);
            foreach (var t in new[] { typeof(GenericCharacterMain), typeof(Idle), typeof(GenericCharacterDeath), typeof(EntityStates.Merc.Slash),
                typeof(EntityStates.Merc.Uppercut), typeof(EntityStates.Merc.Assaulter), typeof(EntityStates.Merc.Evis),
                typeof(EntityStates.LemurianMonster.Bite), typeof(EntityStates.BrotherMonster.HammerSwing) })
                EntityStateCatalog.Register(t);

            hgStandard = new Shader("Hopoo Games/Deferred/Standard", "_Color", "_MainTex", "_Smoothness", "_EmTex", "_EmColor", "_EmPower");
            assets["RoR2/Base/Shaders/HGStandard.shader"] = hgStandard;
            assets["RoR2/Base/Merc/OmniImpactVFXSlashMerc.prefab"] = Effect("OmniImpactVFXSlashMerc");
            assets["RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"] = Effect("OmniExplosionVFXQuick");

            // Each body gets exactly one skill per slot. In the game, Merc's families also offer
            // alternate skill variants.
            var merc = Body("MercBody", "Merc", 110f, 12f, 7f, 20f, 2, 1f,
                Skill("MercGroundLight", "MERC_PRIMARY", typeof(EntityStates.Merc.Slash), "Weapon", 0f, false, InterruptPriority.Any),
                Skill("MercUppercut", "MERC_SECONDARY", typeof(EntityStates.Merc.Uppercut), "Body", 3f, true, InterruptPriority.Skill),
                Skill("MercAssaulter", "MERC_UTILITY", typeof(EntityStates.Merc.Assaulter), "Body", 8f, true, InterruptPriority.PrioritySkill),
                Skill("MercEvis", "MERC_SPECIAL", typeof(EntityStates.Merc.Evis), "Body", 6f, true, InterruptPriority.PrioritySkill));
            var display = Holder("MercDisplay");
            Model("mdlMerc", "Merc", display.transform, 0f);
            assets["RoR2/Base/Merc/MercBody.prefab"] = merc;
            assets["RoR2/Base/Merc/MercDisplay.prefab"] = display;
            assets["RoR2/Base/Merc/MercMonsterMaster.prefab"] = Master("MercMonsterMaster", merc);
            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = survivor.cachedName = "Merc";
            survivor.bodyPrefab = merc;
            survivor.displayPrefab = display;
            SurvivorCatalog.Register(survivor);

            var lemurian = Body("LemurianBody", "Lemurian", 80f, 12f, 6f, 0f, 1, 1f,
                Skill("LemurianBite", "LEMURIAN_PRIMARY", typeof(EntityStates.LemurianMonster.Bite), "Weapon", 2f, false, InterruptPriority.Any));
            assets["RoR2/Base/Lemurian/LemurianBody.prefab"] = lemurian;
            assets["RoR2/Base/Lemurian/LemurianMaster.prefab"] = Master("LemurianMaster", lemurian);
            foreach (var name in new[] { "Brother", "BrotherHurt" })
            {
                var brother = Body(name + "Body", "Brother", 1000f, 16f, 15f, 20f, 1, 1.5f,
                    Skill(name + "HammerSwing", "BROTHER_PRIMARY", typeof(EntityStates.BrotherMonster.HammerSwing), "Weapon", 2f, false, InterruptPriority.Any));
                assets["RoR2/Base/Brother/" + name + "Body.prefab"] = brother;
                assets["RoR2/Base/Brother/" + name + "Master.prefab"] = Master(name + "Master", brother);
            }
        }

        private static void AddTokens()
        {
            var tokens = new Dictionary<string, string>
            {
                { "MERC_PRIMARY_NAME", "Laser Sword" }, { "MERC_SECONDARY_NAME", "Whirlwind" }, { "MERC_UTILITY_NAME", "Blinding Assault" },
                { "MERC_SPECIAL_NAME", "Eviscerate" }, { "LEMURIAN_PRIMARY_NAME", "Bite" }, { "BROTHER_PRIMARY_NAME", "Hammer Swing" },
            };
            foreach (var kv in tokens) Language.Add(kv.Key, kv.Value);
        }

        private static BuffDef Buff(string name)
        {
            var b = ScriptableObject.CreateInstance<BuffDef>();
            b.name = name;
            BuffCatalog.Register(b);
            return b;
        }

        private static ItemDef Item(string name)
        {
            var d = ScriptableObject.CreateInstance<ItemDef>();
            d.name = name;
            ItemCatalog.Register(d);
            return d;
        }

        private static GameEndingDef Ending(string name, bool isWin)
        {
            var e = ScriptableObject.CreateInstance<GameEndingDef>();
            e.name = name;
            e.isWin = isWin;
            return e;
        }

        private static SkillDef Skill(string name, string token, Type state, string machine, float cooldown, bool mustKeyPress, InterruptPriority priority)
        {
            var d = ScriptableObject.CreateInstance<SkillDef>();
            d.name = d.skillName = name;
            d.skillNameToken = token + "_NAME";
            d.skillDescriptionToken = token + "_DESCRIPTION";
            d.activationState = new SerializableEntityStateType(state);
            d.activationStateMachineName = machine;
            d.baseRechargeInterval = cooldown;
            d.stockToConsume = cooldown > 0f ? 1 : 0;
            d.mustKeyPress = mustKeyPress;
            d.interruptPriority = priority;
            SkillCatalog.Register(d);
            return d;
        }

        private static Transform Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        private static GameObject Holder(string name) => Child(name, Host.PrefabHolder.transform).gameObject;

        private static GameObject Effect(string name)
        {
            var go = Holder(name);
            go.AddComponent<ParticleSystem>();
            return go;
        }

        private static GameObject Master(string name, GameObject bodyPrefab)
        {
            var go = Holder(name);
            var master = go.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Monster;
            go.AddComponent<Inventory>();
            go.AddComponent<BaseAI>();
            MasterCatalog.Register(go);
            return go;
        }

        // Root: body, team, health, input, skills (one single-variant family per slot), the Body
        // (GenericCharacterMain) and Weapon (Idle) machines, direction, motor, model locator;
        // model: ModelBase > mdl<prefix>.
        private static GameObject Body(string name, string prefix, float health, float damage, float speed, float armor,
            int jumps, float hurtRadius, params SkillDef[] skills)
        {
            var root = Holder(name);
            var body = root.AddComponent<CharacterBody>();
            body.baseMaxHealth = health;
            // These level values are fixed ratios of the base stats, but RecalculateStats in this
            // stub never reads them.
            body.levelMaxHealth = health * 0.3f;
            body.baseDamage = damage;
            body.levelDamage = damage * 0.2f;
            body.baseMoveSpeed = speed;
            body.baseArmor = armor;
            body.baseJumpCount = jumps;
            root.AddComponent<TeamComponent>();
            root.AddComponent<HealthComponent>();
            root.AddComponent<InputBankTest>();
            var locator = root.AddComponent<SkillLocator>();
            var slots = new[] { "Primary", "Secondary", "Utility", "Special" };
            for (int i = 0; i < skills.Length; i++)
            {
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                family.name = name + slots[i] + "Family";
                family.variants = new[] { new SkillFamily.Variant { skillDef = skills[i] } };
                SkillCatalog.RegisterFamily(family);
                var skill = root.AddComponent<GenericSkill>();
                skill._skillFamily = family;
                if (i == 0) locator.primary = skill;
                else if (i == 1) locator.secondary = skill;
                else if (i == 2) locator.utility = skill;
                else locator.special = skill;
            }
            Machine(root, "Body", typeof(GenericCharacterMain));
            Machine(root, "Weapon", typeof(Idle));
            var direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            root.AddComponent<CharacterMotor>();
            var modelLocator = root.AddComponent<ModelLocator>();
            var modelBase = Child("ModelBase", root.transform);
            direction.targetTransform = modelBase;
            modelLocator.modelTransform = Model("mdl" + prefix, prefix, modelBase, hurtRadius);
            BodyCatalog.Register(root);
            return root;
        }

        private static void Machine(GameObject root, string name, Type main)
        {
            var m = root.AddComponent<EntityStateMachine>();
            m.customName = name;
            m.initialStateType = m.mainStateType = new SerializableEntityStateType(main);
        }

        // The model: CharacterModel, ChildLocator (bones), ModelSkinController with a
        // default skin, mesh renderers, a sword aura (particles) and trail, and the hurt box.
        private static Transform Model(string mdlName, string prefix, Transform parent, float hurtRadius)
        {
            var mdl = Child(mdlName, parent);
            var model = mdl.gameObject.AddComponent<CharacterModel>();
            var childLocator = mdl.gameObject.AddComponent<ChildLocator>();
            var skins = mdl.gameObject.AddComponent<ModelSkinController>();

            var bones = new Dictionary<string, Transform>();
            var pairs = new List<ChildLocator.NameTransformPair>();
            var armature = Child(prefix + "Armature", mdl);
            foreach (var (bone, parentBone, pos, locatorName) in Skeleton)
            {
                var t = Child(bone, parentBone == null ? armature : bones[parentBone]);
                t.localPosition = pos;
                bones[bone] = t;
                if (locatorName != null) pairs.Add(new ChildLocator.NameTransformPair { name = locatorName, transform = t });
            }
            childLocator.SetPairs(pairs.ToArray());

            var mat = new Material(hgStandard) { name = "mat" + prefix };
            var infos = new List<CharacterModel.RendererInfo>();
            void Add<T>(string rendererName, Transform under) where T : Renderer
            {
                var r = Child(rendererName, under).gameObject.AddComponent<T>();
                r.sharedMaterial = mat;
                infos.Add(new CharacterModel.RendererInfo { renderer = r, defaultMaterial = mat, defaultShadowCastingMode = ShadowCastingMode.On });
            }
            // The renderers get the shared material but no mesh, so these models have nothing to
            // draw, unlike the game's prefabs.
            Add<SkinnedMeshRenderer>(prefix + "Mesh", mdl);
            Add<SkinnedMeshRenderer>(prefix + "SwordMesh", mdl);
            Add<MeshRenderer>(prefix + "Scarf", bones["chest"]);
            Child(prefix + "SwordAura", bones["SwordBase"]).gameObject.AddComponent<ParticleSystem>();
            Child(prefix + "SwordTrail", bones["MuzzleSword"]).gameObject.AddComponent<TrailRenderer>();
            model.baseRendererInfos = infos.ToArray();

            var skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = "skin" + prefix + "Default";
            skin.nameToken = "DEFAULT_SKIN";
            skin.rootObject = mdl.gameObject;
            skin.rendererInfos = model.baseRendererInfos;
            skins.skins = new[] { skin };

            if (hurtRadius > 0f)
            {
                var hurt = Child("HurtBox", mdl);
                hurt.localPosition = Vector3.up;
                hurt.gameObject.layer = LayerIndex.entityPrecise.intVal;
                hurt.gameObject.AddComponent<SphereCollider>().radius = hurtRadius;
                hurt.gameObject.AddComponent<HurtBox>();
            }
            return mdl;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base("No Addressables asset of type " + type.Name + " for key '" + key + "'") { }
    }

    /// <summary>
    /// The result is fixed when the handle is created, so nothing loads in the background. A real
    /// Addressables handle completes asynchronously.
    /// </summary>
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        public AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        // An unknown key (or one holding another kind of asset) throws, like the real one.
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            if (RoR2.GameContent.Find(key as string) is T asset) return new AsyncOperationHandle<T>(asset);
            throw new InvalidKeyException(key, typeof(T));
        }
    }
}
