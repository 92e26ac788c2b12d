// Stand-in for Risk of Rain 2 (EntityStates, RoR2): state machines, the base states, the main character state and plain vanilla attacks; plain rules, not the game.
using System;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Death }

    public struct SerializableEntityStateType
    {
        private Type type;

        public SerializableEntityStateType(Type stateType) { type = stateType; }

        public Type stateType => type;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub, whereas the game ties it to network authority over the object.
        /// </summary>
        protected bool isAuthority => true;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected TeamComponent teamComponent => outer.GetComponent<TeamComponent>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat = 1f, moveSpeedStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            var b = characterBody;
            if (b == null) return;
            damageStat = b.damage;
            attackSpeedStat = b.attackSpeed;
            moveSpeedStat = b.moveSpeed;
            critStat = b.crit;
        }

        protected Ray GetAimRay()
        {
            var bank = inputBank;
            return bank != null ? bank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        protected void StartAimMode(float duration, bool snap)
        {
            var dir = characterDirection;
            if (dir == null) return;
            dir.aimModeTimer = Mathf.Max(dir.aimModeTimer, duration);
            if (snap && inputBank != null) dir.forward = inputBank.aimDirection;
        }

        protected TeamIndex GetTeam() => teamComponent != null ? teamComponent.teamIndex : TeamIndex.None;
        protected bool RollCrit() => Util.CheckRoll(critStat);

        protected void SmallHop(CharacterMotor motor, float verticalSpeed)
        {
            if (motor == null) return;
            motor.Motor.ForceUnground();
            motor.velocity = new Vector3(motor.velocity.x, Mathf.Max(motor.velocity.y, verticalSpeed), motor.velocity.z);
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    public class Idle : EntityState { }

    public class GenericCharacterDeath : EntityState
    {
        /// <summary>
        /// This state only stops movement here. Removal is left to the 3 s timer in
        /// HealthComponent.Die, whereas the game's death state also plays the death animation and
        /// schedules the body's removal itself.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor != null) characterMotor.moveDirection = Vector3.zero;
            if (characterDirection != null) characterDirection.moveVector = Vector3.zero;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // The Body machine's main state: walking from the input at moveSpeed, sprinting only while
    // moving, jumps (velocity.y = jumpPower) up to baseJumpCount counting air jumps, and every skill
    // whose key is down is tried with ExecuteIfReady.
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var bank = inputBank;
            var body = characterBody;
            if (bank == null || body == null) return;
            Vector3 move = bank.moveVector;
            move.y = 0f;
            if (move.sqrMagnitude > 1f) move.Normalize();
            bool moving = move.sqrMagnitude > 0.01f;
            body.isSprinting = moving && bank.sprint.down;
            if (characterDirection != null) characterDirection.moveVector = move;
            var motor = characterMotor;
            if (motor != null)
            {
                motor.moveDirection = move;
                if (bank.jump.justPressed && motor.jumpCount < body.maxJumpCount)
                {
                    var v = motor.velocity;
                    if (!motor.isGrounded) { v.x = move.x * body.moveSpeed; v.z = move.z * body.moveSpeed; }
                    v.y = body.jumpPower;
                    motor.Motor.ForceUnground();
                    motor.velocity = v;
                    motor.jumpCount++;
                }
            }
            var skills = skillLocator;
            if (skills == null) return;
            Try(skills.primary, bank.skill1.down);
            Try(skills.secondary, bank.skill2.down);
            Try(skills.utility, bank.skill3.down);
            Try(skills.special, bank.skill4.down);
        }

        private static void Try(GenericSkill skill, bool down) { if (down && skill != null) skill.ExecuteIfReady(); }
    }

    // A plain melee hit for the game's own characters: at half the swing a blast in front of the
    // body (reach metres deep) hits the other teams.
    public class MeleeSwing : BaseSkillState
    {
        protected float coefficient, baseDuration, reach, hop, lunge;
        protected string sound = "Play_merc_sword_swing";
        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / Mathf.Max(0.1f, attackSpeedStat);
            StartAimMode(duration + 0.5f, true);
            Util.PlaySound(sound, gameObject);
            if (hop > 0f) SmallHop(characterMotor, hop);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var aim = GetAimRay();
            if (lunge > 0f && characterMotor != null && fixedAge < duration * 0.5f)
            {
                var flat = new Vector3(aim.direction.x, 0f, aim.direction.z).normalized;
                characterMotor.rootMotion += flat * lunge * Time.fixedDeltaTime;
            }
            if (!fired && fixedAge >= duration * 0.5f)
            {
                fired = true;
                // Each swing is a single sphere blast placed ahead of the aim origin. The game's
                // melee skills hit through hitbox overlap attacks on the model instead.
                new BlastAttack
                {
                    attacker = gameObject, teamIndex = GetTeam(),
                    baseDamage = damageStat * coefficient, position = aim.origin + aim.direction * reach * 0.5f,
                    radius = reach * 0.5f + 1f, crit = RollCrit(),
                }.Fire();
            }
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}

namespace EntityStates.Merc
{
    public class Slash : MeleeSwing { public Slash() { coefficient = 1.3f; baseDuration = 0.5f; reach = 3.5f; } }
    public class Uppercut : MeleeSwing { public Uppercut() { coefficient = 5.5f; baseDuration = 0.6f; reach = 3.5f; hop = 16f; sound = "Play_merc_m2_uppercut"; } }
    public class Assaulter : MeleeSwing { public Assaulter() { coefficient = 3f; baseDuration = 0.4f; reach = 4f; lunge = 40f; sound = "Play_merc_shift_start"; } }
    public class Evis : MeleeSwing { public Evis() { coefficient = 6f; baseDuration = 1f; reach = 10f; sound = "Play_merc_R_start"; } }
}

namespace EntityStates.LemurianMonster
{
    public class Bite : MeleeSwing { public Bite() { coefficient = 2f; baseDuration = 1f; reach = 3f; sound = "Play_lemurian_bite_attack"; } }
}

namespace EntityStates.BrotherMonster
{
    public class HammerSwing : MeleeSwing { public HammerSwing() { coefficient = 3f; baseDuration = 1.2f; reach = 5f; sound = "Play_moonBrother_swing_horizontal"; } }
}

namespace RoR2
{
    // Runs one EntityState at a time; a state set with SetNextState takes over at the start of the
    // next FixedUpdate or Update.
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        private EntityState current, next;

        public EntityState state => current;

        public void SetNextState(EntityState newState) => next = newState;
        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));

        public bool CanInterruptState(InterruptPriority priority)
        {
            var s = next ?? current;
            return s == null || s.GetMinimumInterruptPriority() <= priority;
        }

        public void SetState(EntityState newState)
        {
            next = null;
            if (newState == null) return;
            newState.outer = this;
            current?.OnExit();
            current = newState;
            newState.OnEnter();
        }

        private void Start()
        {
            if (current != null || next != null) return;
            var t = initialStateType.stateType ?? mainStateType.stateType;
            SetState(EntityStateCatalog.InstantiateState(t));
        }

        private void FixedUpdate()
        {
            if (next != null) SetState(next);
            current?.FixedUpdate();
        }

        private void Update()
        {
            if (next != null) SetState(next);
            current?.Update();
        }

        private void OnDestroy()
        {
            var old = current;
            current = next = null;
            old?.OnExit();
        }
    }
}
