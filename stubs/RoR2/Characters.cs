// Stand-in for Risk of Rain 2 (RoR2): character bodies, stats, buffs, health, teams and damage; plain rules, not the game.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType { Generic = 0, IgniteOnHit = 4 }

    public enum AttackerFiltering { NeverHitSelf }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage, procCoefficient;
        public bool crit;
        public GameObject attacker, inflictor;
        public Vector3 position;
        public DamageType damageType;
    }

    public class DamageReport
    {
        public CharacterBody victimBody, attackerBody;
        public GameObject attacker;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            attacker = damageInfo.attacker;
            victimBody = victim.body;
            attackerBody = attacker != null ? attacker.GetComponent<CharacterBody>() : null;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void CharacterDied(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetTeam(CharacterBody body)
        {
            var t = body != null ? body.teamComponent : null;
            return t != null ? t.teamIndex : TeamIndex.None;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { IgnoreFallDamage = 1 }

        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor;
        public Texture portraitIcon;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen = 1f;
        public float baseMoveSpeed = 7f, baseAcceleration = 80f, baseJumpPower = 16f;
        public float baseDamage = 12f, levelDamage, baseAttackSpeed = 1f;
        public float baseCrit = 1f, baseArmor;
        public float sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public uint skinIndex;
        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;

        // Computed by RecalculateStats.
        public float maxHealth, regen, moveSpeed, acceleration, jumpPower, damage, attackSpeed, crit, armor;
        public int maxJumpCount;

        private bool sprinting;
        private float spreadBloom, bloomHold;
        private Dictionary<BuffIndex, int> buffs;          // created at run time, so clones never share them
        private List<KeyValuePair<BuffIndex, float>> timedBuffs;

        public bool isSprinting
        {
            get => sprinting;
            set { if (sprinting == value) return; sprinting = value; RecalculateStats(); }
        }

        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up;
        public float spreadBloomAngle => spreadBloom * 5f;
        /// <summary>
        /// Always true in this stub, whereas in the game it depends on which machine holds network
        /// authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isPlayerControlled => master != null && master.GetComponent<PlayerCharacterMasterController>() != null;
        public Inventory inventory => master != null ? master.inventory : null;
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public HurtBox mainHurtBox => GetComponentInChildren<HurtBox>();

        private void Awake()
        {
            RecalculateStats();
            var hc = healthComponent;
            if (hc != null) hc.health = maxHealth;
            LinkModel();
        }

        private void OnEnable() => instancesList.Add(this);
        private void OnDisable() => instancesList.Remove(this);

        private void Start()
        {
            LinkModel();
            foreach (var s in GetComponents<GenericSkill>()) s.Init();
            onBodyStartGlobal?.Invoke(this);
            onBodyInventoryChangedGlobal?.Invoke(this);
        }

        private void OnDestroy()
        {
            var user = LocalUserManager.GetFirstLocalUser();
            if (user != null && ReferenceEquals(user.cachedBody, this)) user.SetBody(null);
        }

        private void LinkModel()
        {
            var ml = modelLocator;
            var model = ml != null && ml.modelTransform != null ? ml.modelTransform.GetComponent<CharacterModel>() : null;
            if (model != null) model.body = this;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (timedBuffs != null)
                for (int i = timedBuffs.Count - 1; i >= 0; i--)
                {
                    var t = timedBuffs[i];
                    if (t.Value - dt > 0f) { timedBuffs[i] = new KeyValuePair<BuffIndex, float>(t.Key, t.Value - dt); continue; }
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(t.Key);
                }
            bloomHold -= dt;
            if (bloomHold <= 0f) spreadBloom = Mathf.Max(0f, spreadBloom - dt);
            RecalculateStats();
        }

        // Stats from the base values; items: Syringe +15% attack speed, Hoof +14% move speed per stack.
        public void RecalculateStats()
        {
            var inv = inventory;
            int syringes = inv != null ? inv.GetItemCount(RoR2Content.Items.Syringe) : 0;
            int hooves = inv != null ? inv.GetItemCount(RoR2Content.Items.Hoof) : 0;
            float oldMax = maxHealth;
            // Level is never applied: levelMaxHealth and levelDamage are not read. The game scales
            // stats with level, and many more items and buffs affect stats there; here only
            // Syringe, Hoof, WhipBoost and CloakSpeed change any value.
            maxHealth = baseMaxHealth;
            regen = baseRegen;
            damage = baseDamage;
            armor = baseArmor;
            crit = baseCrit;
            attackSpeed = baseAttackSpeed * (1f + 0.15f * syringes);
            float speedBonus = 1f + 0.14f * hooves
                + (HasBuff(RoR2Content.Buffs.WhipBoost) ? 0.3f : 0f)
                + (HasBuff(RoR2Content.Buffs.CloakSpeed) ? 0.4f : 0f);
            moveSpeed = baseMoveSpeed * speedBonus * (sprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseAcceleration * speedBonus;
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            var hc = healthComponent;
            if (hc != null && hc.alive && oldMax > 0f && maxHealth > oldMax) hc.health += maxHealth - oldMax;
            if (hc != null && hc.health > maxHealth) hc.health = maxHealth;
        }

        internal void OnInventoryChanged()
        {
            RecalculateStats();
            onBodyInventoryChangedGlobal?.Invoke(this);
        }

        public int GetBuffCount(BuffIndex index) => buffs != null && buffs.TryGetValue(index, out var n) ? n : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef != null ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void SetBuffCount(BuffIndex index, int count)
        {
            if (index == BuffIndex.None) return;
            if (buffs == null) buffs = new Dictionary<BuffIndex, int>();
            buffs[index] = Math.Max(0, count);
            RecalculateStats();
        }

        public void AddBuff(BuffIndex index) => SetBuffCount(index, GetBuffCount(index) + 1);
        public void AddBuff(BuffDef buffDef) { if (buffDef != null) AddBuff(buffDef.buffIndex); }
        public void RemoveBuff(BuffIndex index) => SetBuffCount(index, GetBuffCount(index) - 1);
        public void RemoveBuff(BuffDef buffDef) { if (buffDef != null) RemoveBuff(buffDef.buffIndex); }

        // A buff that does not stack has its timer refreshed instead of gaining a second stack.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (buffDef == null) return;
            if (timedBuffs == null) timedBuffs = new List<KeyValuePair<BuffIndex, float>>();
            if (!buffDef.canStack)
            {
                int i = timedBuffs.FindIndex(t => t.Key == buffDef.buffIndex);
                if (i >= 0) { timedBuffs[i] = new KeyValuePair<BuffIndex, float>(buffDef.buffIndex, Mathf.Max(timedBuffs[i].Value, duration)); return; }
            }
            timedBuffs.Add(new KeyValuePair<BuffIndex, float>(buffDef.buffIndex, duration));
            AddBuff(buffDef);
        }

        public void AddSpreadBloom(float value)
        {
            spreadBloom = Mathf.Clamp01(spreadBloom + value);
            bloomHold = 0.2f;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        private bool dead;
        private float burnPerSecond, burnTick;
        private GameObject burnAttacker;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body != null ? body.maxHealth : 100f;
        public bool alive => !dead;

        // Crits double; armor a reduces by 100 / (100 + a); HiddenInvincibility rejects the hit;
        // IgniteOnHit sets the victim on fire for 4 s, burning half the hit's damage over that time.
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (dead || damageInfo == null) return;
            var b = body;
            if (b != null && b.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            // procCoefficient and inflictor are never read. There are no shields, barriers or
            // on-hit item effects, all of which the game's damage handling includes.
            float raw = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float dmg = raw;
            if (b != null)
                dmg *= b.armor >= 0f ? 100f / (100f + b.armor) : 2f - 100f / (100f - b.armor);
            health -= dmg;
            if ((damageInfo.damageType & DamageType.IgniteOnHit) != 0 && b != null)
            {
                b.AddTimedBuff(RoR2Content.Buffs.OnFire, 4f);
                burnPerSecond = Mathf.Max(burnPerSecond, raw * 0.5f / 4f);
                burnAttacker = damageInfo.attacker;
            }
            if (health <= 0f) Die(new DamageReport(damageInfo, this));
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (dead || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        private void FixedUpdate()
        {
            if (dead) return;
            float dt = Time.fixedDeltaTime;
            var b = body;
            if (b != null && burnPerSecond > 0f && b.HasBuff(RoR2Content.Buffs.OnFire))
            {
                burnTick += dt;
                if (burnTick >= 0.5f)
                {
                    burnTick -= 0.5f;
                    TakeDamage(new DamageInfo { damage = burnPerSecond * 0.5f, attacker = burnAttacker });
                }
            }
            else { burnPerSecond = 0f; burnTick = 0f; }
            if (!dead && b != null) health = Mathf.Min(fullHealth, health + b.regen * dt);
        }

        // The body stops (death state), the death is announced, and the body is removed 3 s later.
        private void Die(DamageReport report)
        {
            dead = true;
            health = 0f;
            var b = body;
            foreach (var machine in GetComponents<EntityStateMachine>())
                machine.SetState(machine.customName == "Body" ? new GenericCharacterDeath() : (EntityState)new Idle());
            if (b != null) b.isSprinting = false;
            GlobalEventManager.CharacterDied(report);
            if (b != null && b.master != null) b.master.OnBodyDeath();
            Destroy(gameObject, 3f);
        }
    }
}
