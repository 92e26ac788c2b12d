// Stand-in for Risk of Rain 2 (RoR2): character bodies, stats, buffs, health, teams and damage; plain rules, not the game.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType { Generic = 0, NonLethal = 1, BypassArmor = 2, IgniteOnHit = 4, DoT = 8, Stun1s = 16, AOE = 32, BypassOneShotProtection = 64, Silent = 128 }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public struct ProcChainMask { public uint mask; }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageType damageType;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public GameObject attacker;
        public BodyIndex victimBodyIndex = BodyIndex.None, attackerBodyIndex = BodyIndex.None;
        public float damageDealt, combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            attacker = damageInfo.attacker;
            victimBody = victim != null ? victim.body : null;
            attackerBody = attacker != null ? attacker.GetComponent<CharacterBody>() : null;
            if (victimBody != null) victimBodyIndex = victimBody.bodyIndex;
            if (attackerBody != null) attackerBodyIndex = attackerBody.bodyIndex;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void CharacterDied(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
        internal static void DamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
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
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2 }

        public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f;
        public float baseMoveSpeed = 7f, levelMoveSpeed, baseAcceleration = 80f, baseJumpPower = 16f;
        public float baseDamage = 12f, levelDamage = 2.4f, baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit = 1f, levelCrit, baseArmor, levelArmor;
        public float sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public float level = 1f;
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

        // Stats from the base values and level; items: Syringe +15% attack speed, Hoof +14% move speed per stack.
        public void RecalculateStats()
        {
            float lv = Mathf.Max(0f, level - 1f);
            var inv = inventory;
            int syringes = inv != null ? inv.GetItemCount(RoR2Content.Items.Syringe) : 0;
            int hooves = inv != null ? inv.GetItemCount(RoR2Content.Items.Hoof) : 0;
            float oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * lv;
            regen = baseRegen + levelRegen * lv;
            damage = baseDamage + levelDamage * lv;
            armor = baseArmor + levelArmor * lv;
            crit = baseCrit + levelCrit * lv;
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv) * (1f + 0.15f * syringes);
            float speedBonus = 1f + 0.14f * hooves
                + (HasBuff(RoR2Content.Buffs.WhipBoost) ? 0.3f : 0f)
                + (HasBuff(RoR2Content.Buffs.CloakSpeed) ? 0.4f : 0f);
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * speedBonus * (sprinting ? sprintingSpeedMultiplier : 1f);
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
        public bool HasBuff(BuffIndex index) => GetBuffCount(index) > 0;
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

        public void AddTimedBuff(BuffIndex index, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(index), duration);

        public void AddSpreadBloom(float value)
        {
            spreadBloom = Mathf.Clamp01(spreadBloom + value);
            bloomHold = 0.2f;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public bool godMode;
        private bool dead;
        private float burnPerSecond, burnTick;
        private GameObject burnAttacker;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body != null ? body.maxHealth : 100f;
        public bool alive => !dead;
        public float combinedHealthFraction => fullHealth > 0f ? health / fullHealth : 0f;

        // Crits double; armor a reduces by 100 / (100 + a); HiddenInvincibility rejects the hit;
        // IgniteOnHit sets the victim on fire for 4 s, burning half the hit's damage over that time.
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (dead || damageInfo == null || damageInfo.rejected) return;
            var b = body;
            if (godMode || (b != null && b.HasBuff(RoR2Content.Buffs.HiddenInvincibility))) { damageInfo.rejected = true; return; }
            float raw = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float dmg = raw;
            if ((damageInfo.damageType & DamageType.BypassArmor) == 0 && b != null)
                dmg *= b.armor >= 0f ? 100f / (100f + b.armor) : 2f - 100f / (100f - b.armor);
            float before = health;
            health -= dmg;
            if ((damageInfo.damageType & DamageType.NonLethal) != 0 && before >= 1f) health = Mathf.Max(health, 1f);
            if ((damageInfo.damageType & DamageType.IgniteOnHit) != 0 && b != null)
            {
                b.AddTimedBuff(RoR2Content.Buffs.OnFire, 4f);
                burnPerSecond = Mathf.Max(burnPerSecond, raw * 0.5f / 4f);
                burnAttacker = damageInfo.attacker;
            }
            var report = new DamageReport(damageInfo, this, dmg, before);
            GlobalEventManager.DamageDealt(report);
            if (health <= 0f) Die(report);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (dead || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public void Suicide(GameObject killerOverride = null)
        {
            if (dead) return;
            health = 0f;
            Die(new DamageReport(new DamageInfo { attacker = killerOverride, damage = 0f }, this, 0f, 0f));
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
                    TakeDamage(new DamageInfo { damage = burnPerSecond * 0.5f, attacker = burnAttacker, damageType = DamageType.DoT, procCoefficient = 0f, position = b.corePosition });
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
            if (b != null && b.master != null) b.master.OnBodyDeath(b);
            Destroy(gameObject, 3f);
        }
    }
}
