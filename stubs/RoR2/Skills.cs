// Stand-in for Risk of Rain 2 (RoR2, RoR2.Skills): skill definitions, families, the skill locator and skill slots with stocks and cooldowns; plain rules, not the game.
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation = true, fullRestockOnAssign;
        public bool isCombatSkill, mustKeyPress, resetCooldownTimerOnUse, dontAllowPastMaxStocks;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            /// <summary>
            /// The arguments are ignored and the node stores nothing here, while in the game the
            /// constructor keeps the name and folder flag and links the node under its parent.
            /// </summary>
            public Node(string name, bool isFolder, Node parent) { }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (skill == null) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }

    // One skill slot: the family's variant picked by the loadout (variantIndex, set before the body
    // starts), an optional override, stocks and the cooldown that refills them.
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Upgrade }

        private class Override { public object source; public SkillDef def; public SkillOverridePriority priority; }

        public SkillFamily _skillFamily;
        public int variantIndex = -1;
        public SkillDef baseSkill;
        public int stock;
        public float rechargeStopwatch;
        private bool initialized;
        private List<Override> overrides;

        public SkillFamily skillFamily => _skillFamily;
        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public SkillDef skillDef
        {
            get
            {
                Override best = null;
                if (overrides != null)
                    foreach (var o in overrides)
                        if (best == null || o.priority >= best.priority) best = o;
                return best != null ? best.def : baseSkill;
            }
        }

        /// <summary>
        /// Only the definition's base stock counts in this stub, while the game's GenericSkill also
        /// adds the extra stock that the body grants to the slot.
        /// </summary>
        public int maxStock { get { var d = skillDef; return d != null ? d.baseMaxStock : 0; } }
        /// <summary>
        /// The base interval is returned unchanged here, while the game scales it by the slot's
        /// cooldown modifiers from the body's items and buffs.
        /// </summary>
        public float finalRechargeInterval { get { var d = skillDef; return d != null ? d.baseRechargeInterval : 0f; } }
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);

        public EntityStateMachine stateMachine
        {
            get
            {
                var d = skillDef;
                if (d == null) return null;
                foreach (var m in GetComponents<EntityStateMachine>())
                    if (m.customName == d.activationStateMachineName) return m;
                return null;
            }
        }

        public void Init()
        {
            if (initialized) return;
            initialized = true;
            var family = _skillFamily;
            if (family != null && family.variants.Length > 0)
            {
                int i = variantIndex >= 0 && variantIndex < family.variants.Length ? variantIndex : 0;
                baseSkill = family.variants[i].skillDef;
            }
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        private void Start() => Init();

        private void FixedUpdate()
        {
            Init();
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += Time.fixedDeltaTime;
            float interval = finalRechargeInterval;
            if (rechargeStopwatch < interval) return;
            var d = skillDef;
            stock = Mathf.Min(maxStock, stock + (d != null ? Mathf.Max(1, d.rechargeStock) : 1));
            rechargeStopwatch = stock >= maxStock ? 0f : rechargeStopwatch - interval;
        }

        // Runs the skill when it has the stock, its state machine's current state allows the
        // skill's interrupt priority, and (mustKeyPress) its key holds a press not used yet.
        public bool ExecuteIfReady()
        {
            Init();
            var d = skillDef;
            if (d == null || stock < d.requiredStock) return false;
            var machine = stateMachine;
            if (machine == null || !machine.CanInterruptState(d.interruptPriority)) return false;
            if (d.mustKeyPress)
            {
                var bank = GetComponent<InputBankTest>();
                var locator = GetComponent<SkillLocator>();
                var slot = locator != null ? locator.FindSkillSlot(this) : SkillSlot.None;
                if (bank != null && slot != SkillSlot.None)
                {
                    ref var button = ref bank.Button(slot);
                    if (!button.down || button.hasPressBeenClaimed) return false;
                    button.hasPressBeenClaimed = true;
                }
            }
            var state = EntityStateCatalog.InstantiateState(d.activationState);
            if (state == null) return false;
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            machine.SetNextState(state);
            stock -= d.stockToConsume;
            if (d.cancelSprintingOnActivation && characterBody != null) characterBody.isSprinting = false;
            return true;
        }

        public void AddOneStock()
        {
            stock = Mathf.Min(maxStock, stock + 1);
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            var before = this.skillDef;
            if (overrides == null) overrides = new List<Override>();
            if (overrides.Exists(o => o.source == source && o.def == skillDef && o.priority == priority)) return;
            overrides.Add(new Override { source = source, def = skillDef, priority = priority });
            if (this.skillDef != before) Restock();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides == null) return;
            var before = this.skillDef;
            overrides.RemoveAll(o => o.source == source && o.def == skillDef && o.priority == priority);
            if (this.skillDef != before) Restock();
        }

        private void Restock()
        {
            stock = maxStock;
            rechargeStopwatch = 0f;
        }
    }
}
