// Stand-in for Risk of Rain 2 (RoR2, RoR2.CharacterAI, RoR2.UI, RoR2.Navigation): masters, inventory, player input, a simple AI, character select, the run and spawning; plain rules, not the game.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RoR2
{
    public class Inventory : MonoBehaviour
    {
        private Dictionary<ItemIndex, int> counts;   // created at run time, so clones never share it
        public event Action onInventoryChanged;

        public int GetItemCount(ItemIndex index) => counts != null && counts.TryGetValue(index, out var n) ? n : 0;
        public int GetItemCount(ItemDef itemDef) => itemDef != null ? GetItemCount(itemDef.itemIndex) : 0;
        public void GiveItem(ItemDef itemDef, int count) { if (itemDef != null) GiveItem(itemDef.itemIndex, count); }

        public void GiveItem(ItemIndex index, int count)
        {
            if (index == ItemIndex.None || count == 0) return;
            if (counts == null) counts = new Dictionary<ItemIndex, int>();
            counts[index] = Math.Max(0, GetItemCount(index) + count);
            onInventoryChanged?.Invoke();
            var master = GetComponent<CharacterMaster>();
            var body = master != null ? master.GetBody() : null;
            if (body != null) body.OnInventoryChanged();
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        /// <summary>
        /// Here this is a plain List that any caller can change, while the game exposes its master
        /// list as a read-only collection.
        /// </summary>
        public static readonly List<CharacterMaster> readOnlyInstancesList = new List<CharacterMaster>();

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public int[] skillVariants;   // loadout: variant per SkillSlot (null = the families' defaults)
        public uint skinIndex;
        private CharacterBody body;

        public Inventory inventory { get { var i = GetComponent<Inventory>(); return i != null ? i : gameObject.AddComponent<Inventory>(); } }
        public CharacterBody GetBody() => body != null ? body : null;
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        private void OnEnable() => readOnlyInstancesList.Add(this);
        private void OnDisable() => readOnlyInstancesList.Remove(this);

        // Spawns bodyPrefab live with this master's team, loadout and skin; a player's body becomes
        // the local user's body.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (body != null) Destroy(body.gameObject);
            var go = Instantiate(bodyPrefab, position, Quaternion.identity);
            body = go.GetComponent<CharacterBody>();
            body.master = this;
            body.skinIndex = skinIndex;
            var index = BodyCatalog.FindBodyIndex(bodyPrefab.name);
            if (index != BodyIndex.None) body.bodyIndex = index;
            var team = go.GetComponent<TeamComponent>();
            if (team != null) team.teamIndex = teamIndex;
            var skills = go.GetComponent<SkillLocator>();
            if (skills != null && skillVariants != null)
                for (int i = 0; i < 4 && i < skillVariants.Length; i++)
                {
                    var s = skills.GetSkill((SkillSlot)i);
                    if (s != null) s.variantIndex = skillVariants[i];
                }
            var direction = go.GetComponent<CharacterDirection>();
            if (direction != null) direction.forward = rotation * Vector3.forward;
            var ml = go.GetComponent<ModelLocator>();
            var skinController = ml != null && ml.modelTransform != null ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            if (skinController != null) skinController.ApplySkin((int)skinIndex);
            body.RecalculateStats();
            if (body.healthComponent != null) body.healthComponent.health = body.maxHealth;
            var user = LocalUserManager.GetFirstLocalUser();
            if (user != null && playerCharacterMasterController != null)
                user.SetBody(body);
            return body;
        }

        internal void OnBodyDeath()
        {
            if (playerCharacterMasterController == null) Destroy(gameObject, 3f);
        }
    }

    // Stand-in input: the host sets move, aim and the held keys (primary, secondary, utility,
    // special, sprint, jump); they go into the body's InputBankTest every fixed step, before the
    // body's state machines run (the master is older than its body).
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        /// <summary>
        /// As with the master list, this is a changeable List here, where the game exposes a
        /// read-only collection.
        /// </summary>
        public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();

        public Vector3 move;
        public Vector3 aim = Vector3.forward;
        public readonly HashSet<string> held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void OnEnable() => instances.Add(this);
        private void OnDisable() => instances.Remove(this);

        private void FixedUpdate()
        {
            var m = master;
            var body = m != null ? m.GetBody() : null;
            var bank = body != null ? body.inputBank : null;
            if (bank == null) return;
            bank.moveVector = move;
            bank.aimDirection = aim;
            bank.skill1.PushState(held.Contains("primary"));
            bank.skill2.PushState(held.Contains("secondary"));
            bank.skill3.PushState(held.Contains("utility"));
            bank.skill4.PushState(held.Contains("special"));
            bank.sprint.PushState(held.Contains("sprint"));
            bank.jump.PushState(held.Contains("jump"));
        }
    }

    public static class Spawner
    {
        public static CharacterMaster SpawnMaster(string masterName, Vector3 position, TeamIndex team)
        {
            var prefab = MasterCatalog.FindMasterPrefab(masterName);
            if (prefab == null) throw new ArgumentException("Unknown master: " + masterName);
            var master = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterMaster>();
            master.teamIndex = team;
            master.SpawnBody(position, Quaternion.identity);
            return master;
        }
    }

    // The character select screen: the chosen survivor's display stands at the origin.
    public static class CharacterSelect
    {
        public static SurvivorDef survivor;
        public static GameObject display;
        public static readonly int[] skillVariants = new int[4];
        public static uint skin;

        public static void Select(string survivorName)
        {
            var def = SurvivorCatalog.FindSurvivorDef(survivorName);
            if (def == null) throw new ArgumentException("Unknown survivor: " + survivorName);
            if (display != null) UnityEngine.Object.Destroy(display);
            survivor = def;
            Array.Clear(skillVariants, 0, skillVariants.Length);
            skin = 0;
            display = def.displayPrefab != null ? UnityEngine.Object.Instantiate(def.displayPrefab, Vector3.zero, Quaternion.identity) : null;
            ApplyDisplaySkin();
        }

        public static bool SetSkillVariant(SkillSlot slot, int variant)
        {
            var skills = survivor != null && survivor.bodyPrefab != null ? survivor.bodyPrefab.GetComponent<SkillLocator>() : null;
            var family = skills != null && skills.GetSkill(slot) != null ? skills.GetSkill(slot).skillFamily : null;
            if (family == null || variant < 0 || variant >= family.variants.Length) return false;
            skillVariants[(int)slot] = variant;
            return true;
        }

        // Refused (false) for an unknown index or a skin whose unlockable the local profile lacks.
        public static bool SetSkin(uint index)
        {
            var skins = BodySkins();
            if (index >= skins.Length) return index == 0 && skins.Length == 0;
            var def = skins[index];
            if (def != null && def.unlockableDef != null)
            {
                var user = LocalUserManager.GetFirstLocalUser();
                if (user == null || !user.userProfile.HasUnlockable(def.unlockableDef)) return false;
            }
            skin = index;
            ApplyDisplaySkin();
            return true;
        }

        public static SkinDef[] BodySkins()
        {
            var ml = survivor != null && survivor.bodyPrefab != null ? survivor.bodyPrefab.GetComponent<ModelLocator>() : null;
            var ctrl = ml != null && ml.modelTransform != null ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            return ctrl != null && ctrl.skins != null ? ctrl.skins : new SkinDef[0];
        }

        private static void ApplyDisplaySkin()
        {
            var ctrl = display != null ? display.GetComponentInChildren<ModelSkinController>(true) : null;
            if (ctrl != null) ctrl.ApplySkin((int)skin);
        }
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    // A run: the stage scene with its ground (a 1000 m box on the world layer, top at y = 0), the
    // player's master and body, stage advances and the game over.
    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run, RunReport> onClientGameOverGlobal;

        public DifficultyIndex selectedDifficulty;

        public static Run Begin(DifficultyIndex difficulty)
        {
            var survivor = CharacterSelect.survivor;
            if (survivor == null) throw new InvalidOperationException("No survivor selected (CharacterSelect.Select first).");
            if (instance != null) instance.TearDown();
            if (LocalUserManager.GetFirstLocalUser() == null) LocalUserManager.Login();
            var go = new GameObject("Run");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<Run>();
            instance.selectedDifficulty = difficulty;
            // Every run here starts on this one scene, whereas the game chooses the first stage
            // from its list of stages.
            instance.LoadStage("golemplains");
            var masterObject = new GameObject("PlayerMaster");
            DontDestroyOnLoad(masterObject);
            var master = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<Inventory>();
            masterObject.AddComponent<PlayerCharacterMasterController>();
            master.bodyPrefab = survivor.bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            master.skillVariants = (int[])CharacterSelect.skillVariants.Clone();
            master.skinIndex = CharacterSelect.skin;
            master.SpawnBody(Vector3.zero, Quaternion.identity);
            return instance;
        }

        public void AdvanceStage(string sceneName)
        {
            LoadStage(sceneName);
            foreach (var pc in PlayerCharacterMasterController.instances.ToArray())
                pc.master.SpawnBody(Vector3.zero, Quaternion.identity);
        }

        // The game over is announced while the player's body still lives; then the run is torn down.
        public void End(GameEndingDef gameEnding)
        {
            onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEnding });
            TearDown();
        }

        private void TearDown()
        {
            foreach (var m in CharacterMaster.readOnlyInstancesList.ToArray())
            {
                var b = m.GetBody();
                if (b != null) Destroy(b.gameObject);
                Destroy(m.gameObject);
            }
            var user = LocalUserManager.GetFirstLocalUser();
            if (user != null) user.SetBody(null);
            if (instance == this) instance = null;
            Destroy(gameObject);
            SceneManager.LoadScene("title");
        }

        private void LoadStage(string scene)
        {
            SceneManager.LoadScene(scene);
            var ground = new GameObject("Ground");
            ground.layer = LayerIndex.world.intVal;
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);
        }
    }

    public class UserProfile
    {
        public readonly HashSet<string> unlockables = new HashSet<string>();
        public readonly List<string> achievements = new List<string>();

        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockableDef == null || unlockables.Contains(unlockableDef.cachedName);
        public void GrantUnlockable(UnlockableDef unlockableDef) { if (unlockableDef != null) unlockables.Add(unlockableDef.cachedName); }
        public bool HasAchievement(string achievementName) => achievements.Contains(achievementName);
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public CharacterBody cachedBody;
        public event Action onBodyChanged;

        internal void SetBody(CharacterBody body)
        {
            cachedBody = body;
            onBodyChanged?.Invoke();
        }
    }
}

namespace RoR2.CharacterAI
{
    // Targets the nearest living body of another team, walks up to it and holds primary within attackRange.
    public class BaseAI : MonoBehaviour
    {
        public float attackRange = 6f, stopRange = 2.5f;
        public CharacterBody currentTarget;

        private void FixedUpdate()
        {
            var master = GetComponent<CharacterMaster>();
            var body = master != null ? master.GetBody() : null;
            var bank = body != null ? body.inputBank : null;
            if (bank == null || !body.healthComponent.alive) return;
            currentTarget = Nearest(body);
            var move = Vector3.zero;
            bool attack = false;
            if (currentTarget != null)
            {
                var to = currentTarget.footPosition - body.footPosition;
                var flat = new Vector3(to.x, 0f, to.z);
                if (flat.magnitude > stopRange) move = flat.normalized;
                bank.aimDirection = currentTarget.corePosition - body.corePosition;
                attack = to.magnitude <= attackRange;
            }
            bank.moveVector = move;
            bank.skill1.PushState(attack);
            bank.skill2.PushState(false);
            bank.skill3.PushState(false);
            bank.skill4.PushState(false);
            bank.sprint.PushState(false);
            bank.jump.PushState(false);
        }

        private static CharacterBody Nearest(CharacterBody self)
        {
            var team = TeamComponent.GetTeam(self);
            CharacterBody best = null;
            float bestDistance = float.MaxValue;
            foreach (var b in CharacterBody.instancesList)
            {
                if (!HurtBox.IsTarget(b, self, team)) continue;
                float d = (b.footPosition - self.footPosition).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = b; }
            }
            return best;
        }
    }
}

namespace RoR2.UI
{
    public class GenericNotification : MonoBehaviour { }
}

namespace RoR2.Navigation
{
    /// <summary>
    /// Empty in this stub; the game's NodeGraph holds the navigation nodes and the links between
    /// them.
    /// </summary>
    public class NodeGraph : ScriptableObject { }
}
