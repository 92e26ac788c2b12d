/*
 * Drives a character's Animator from game state each frame. Update first resolves the body and its
 * primary and utility skill state machines, retrying until the body is found. It then runs the
 * hit-stop countdown, adds skin effects once, and handles death, which stops all later work. After
 * that it writes locomotion parameters and detects jumps and hard landings from motor data. It
 * spots new skill states by comparing them with last frame's, fires gesture or action triggers
 * with timers, and blends the Gesture and Action layer weights. LateUpdate runs after the animator
 * has posed the model and twists the chest and head toward the aim. It fades that twist out when
 * Update has flagged an action.
 */
using EntityStates;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace Cinderwake
{
    /// <summary>
    /// Drives Cinderwake's Animator: mixes body locomotion (walk/run/jump/fall/land) with skill gestures
    /// detected from the skill state machines. Aim-pitch is applied in LateUpdate after the
    /// animator so it is not immediately overwritten.
    /// </summary>
    public class CinderwakeAnimDriver : MonoBehaviour
    {
        private Animator anim;
        private CharacterBody body;
        private EntityStateMachine weaponMachine;
        private EntityStateMachine bodyMachine;

        private EntityState lastWeapon, lastBody;
        /// <summary>
        /// -1 means the controller lacks that layer. Blend and the death branch then skip it.
        /// </summary>
        private int gestureLayer = -1, actionLayer = -1;
        private float gestureTimer, actionTimer;

        /// <summary>
        /// Starts true so touching ground on the first frame does not count as a landing.
        /// </summary>
        private bool wasGrounded = true;
        private int lastJumpCount;
        /// <summary>
        /// Set in Start so that only parameters the controller actually has are written.
        /// </summary>
        private bool hasAttackSpeed, hasMoveRatio, hasDirectional;
        /// <summary>
        /// Written in Update and read in LateUpdate of the same frame to turn off the aim twist.
        /// </summary>
        private bool actionOnNow;
        private CinderwakeBones bones;
        private float pitchW, yawW;
        private float hitPauseTimer;
        private bool dead;
        private bool skinFx;
        /// <summary>
        /// The most negative vertical speed seen while airborne. It is reset to 0 at each
        /// touchdown.
        /// </summary>
        private float lastFallSpeed;

        /// <summary>
        /// Animation lengths are given in frames at 30 fps. For example, 20f / Fps = 0.667 s.
        /// </summary>
        private const float Fps = 30f;

        private void Start()
        {
            anim = GetComponent<Animator>();
            FindBody();
            if (anim != null)
            {
                gestureLayer = anim.GetLayerIndex("Gesture");
                actionLayer = anim.GetLayerIndex("Action");
                foreach (var p in anim.parameters)
                {
                    if (p.name == "attackSpeed") hasAttackSpeed = true;
                    if (p.name == "moveSpeedRatio") hasMoveRatio = true;
                    if (p.name == "forwardSpeed") hasDirectional = true;
                }
            }
        }

        /// <summary>
        /// The weapon machine comes from the primary skill and the body machine from the utility
        /// skill. With no CharacterModel above it, the earlier references are kept.
        /// </summary>
        private void FindBody()
        {
            var cm = GetComponentInParent<CharacterModel>();
            if (cm != null) body = cm.body;
            if (body != null && body.skillLocator != null)
            {
                if (body.skillLocator.primary != null) weaponMachine = body.skillLocator.primary.stateMachine;
                if (body.skillLocator.utility != null) bodyMachine = body.skillLocator.utility.stateMachine;
            }
        }

        /// <summary>Hit-stop: animator speed 0 until the pause expires.</summary>
        public void HitPause(float duration)
        {
            // Max keeps a shorter hit-stop from cutting a longer one short. Update restores speed
            // 1 when the timer runs out.
            if (anim == null || dead) return;
            hitPauseTimer = Mathf.Max(hitPauseTimer, duration);
            anim.speed = 0f;
        }

        private void Update()
        {
            if (anim == null || dead) return;

            if (hitPauseTimer > 0f)
            {
                hitPauseTimer -= Time.deltaTime;
                if (hitPauseTimer <= 0f) anim.speed = 1f;
            }

            // Retries every frame until all three are found. Only the body is required to go on,
            // because a missing machine just gives a null state below.
            if (body == null || weaponMachine == null || bodyMachine == null)
            {
                FindBody();
                if (body == null) return;
            }

            // Runs once, after the body exists, because skinIndex comes from it.
            if (!skinFx)
            {
                skinFx = true;
                AddSkinEffects((int)body.skinIndex);
            }

            // Death sets dead, which stops both Update and LateUpdate from then on. Speed is
            // forced to 1 so a pending hit-stop cannot freeze the death animation, and the layer
            // weights are set at once instead of blended.
            if (body.healthComponent != null && !body.healthComponent.alive)
            {
                dead = true;
                anim.speed = 1f;
                CinderwakeSounds.Play(CinderwakeSounds.Death, gameObject);
                Vector3 bp = transform.position + Vector3.up;
                // Death burst and flash
                CinderwakeVFX.Burst(bp, 40, 4f, 0.35f, 1.4f, CinderwakeContent.Cyan, false, -0.5f, 0.6f, null, 180f);
                CinderwakeVFX.Flash(bp, 7f, 5f, 0.8f, CinderwakeContent.Cyan);
                anim.SetTrigger("death");
                if (gestureLayer >= 0) anim.SetLayerWeight(gestureLayer, 0f);
                if (actionLayer >= 0) anim.SetLayerWeight(actionLayer, 1f);
                return;
            }

            var motor = body.characterMotor;
            // With no motor the character counts as grounded, so no jump or landing logic fires.
            bool grounded = motor == null || motor.isGrounded;
            Vector3 move = body.inputBank != null ? body.inputBank.moveVector : Vector3.zero;
            // The 0.5 floor means dividing a gesture length by aspd can at most double it.
            float aspd = Mathf.Max(0.5f, body.attackSpeed);

            anim.SetBool("isGrounded", grounded);
            anim.SetBool("isMoving", move.sqrMagnitude > 0.01f);
            anim.SetBool("isSprinting", body.isSprinting);
            if (hasAttackSpeed) anim.SetFloat("attackSpeed", aspd);

            // Directional locomotion: planted moves blend backward/strafe cycles instead of
            // forward-only, and footstep cadence tracks real ground speed.
            if (hasMoveRatio && motor != null)
            {
                Vector3 v = motor.velocity; v.y = 0f;
                float baseSpeed = body.isSprinting ? 10.5f : 7.5f;
                // With the running base of 7.5, a speed of 15 gives 2, clamped to 1.8, and a speed
                // of 3 gives 0.4, raised to 0.7.
                anim.SetFloat("moveSpeedRatio", Mathf.Clamp(v.magnitude / baseSpeed, 0.7f, 1.8f));
            }
            if (hasDirectional)
            {
                // Converts the move input to local space. With no input it defaults to forward,
                // and the 0.08 damping smooths changes in direction.
                Vector3 localDir = move.sqrMagnitude > 0.01f ? transform.InverseTransformDirection(move.normalized) : Vector3.forward;
                anim.SetFloat("forwardSpeed", localDir.z, 0.08f, Time.deltaTime);
                anim.SetFloat("rightSpeed", localDir.x, 0.08f, Time.deltaTime);
            }

            if (motor != null)
            {
                // A jump is detected when jumpCount rises. A second or later jump in the air plays
                // bonusjump on the action layer for 20 frames, while other jumps only set the
                // plain trigger.
                if (motor.jumpCount > lastJumpCount)
                {
                    if (motor.jumpCount >= 2 && !grounded)
                        Action("bonusjump", 20f / Fps);
                    else
                        anim.SetTrigger("jump");
                }
                lastJumpCount = motor.jumpCount;
                if (!grounded) lastFallSpeed = Mathf.Min(lastFallSpeed, motor.velocity.y);
            }

            // Skill gesture detection
            var ws = weaponMachine != null ? weaponMachine.state : null;
            // Fires only when the state object changes, so a new instance of the same state type
            // triggers again. step 0 to 2 maps to lash1 to lash3, and step 2 lasts longer. At aspd
            // 2, step 2 gives 34 / 30 / 2 = 0.567 s.
            if (ws != null && ws != lastWeapon)
            {
                if (ws is Cinderwake.SkillStates.FlickerStrikes fs)
                    Gesture("lash" + (fs.step + 1), (fs.step == 2 ? 34f : 26f) / Fps / aspd);
                else if (ws is Cinderwake.SkillStates.WispBolts)
                    Gesture("cast", 16f / Fps / aspd);
            }
            lastWeapon = ws;

            var bs = bodyMachine != null ? bodyMachine.state : null;
            if (bs != lastBody)
            {
                // Leaving CometDive into anything but FlameWake or EmberGrapple plays diveland. If
                // the new state also matches a case below, that Action sets its trigger too and
                // overwrites actionTimer.
                if (lastBody is Cinderwake.SkillStates.CometDive && !(bs is Cinderwake.SkillStates.FlameWake) && !(bs is Cinderwake.SkillStates.EmberGrapple))
                    Action("diveland", 20f / Fps);
                // A time of 0 is used where the state itself keeps the action layer on through
                // bodyState instead of a timer. The plant and dash choice for EmberAnchor follows
                // its teleported flag.
                if (bs is Cinderwake.SkillStates.CometDive) Action("dive", 0f);
                else if (bs is Cinderwake.SkillStates.EmberGrapple) Action("grapple", 0f);
                else if (bs is Cinderwake.SkillStates.FlameWake) Action("dash", 0.6f);
                else if (bs is Cinderwake.SkillStates.SupernovaRun) Action("supernova", 0f);
                else if (bs is Cinderwake.SkillStates.Wildfire) Action("ignite", 26f / Fps);
                else if (bs is Cinderwake.SkillStates.EmberAnchor ea) Action(ea.teleported ? "dash" : "plant", 0.6f);
            }
            lastBody = bs;

            // actionTimer has not yet been decremented this frame. The 0.05 margin ignores an
            // action that is about to end.
            bool inAction = bs is Cinderwake.SkillStates.CometDive || bs is Cinderwake.SkillStates.EmberGrapple
                            || bs is Cinderwake.SkillStates.SupernovaRun || bs is Cinderwake.SkillStates.FlameWake
                            || actionTimer > 0.05f;

            // Landing: trigger based on actual fall distance and skip if an action gesture is playing.
            if (grounded && !wasGrounded)
            {
                // Only a touchdown after falling faster than 14 units/s plays the heavy landing,
                // and only when no action is running. Any touchdown resets the tracked fall speed.
                if (lastFallSpeed < -14f && !inAction)
                {
                    Action("land", 14f / Fps);
                    CinderwakeSounds.Play(CinderwakeSounds.Land, body.gameObject);
                    CinderwakeVFX.Ring(body.footPosition + Vector3.up * 0.05f, 2.2f, 0.3f, CinderwakeContent.Cyan, 0.2f);
                }
                lastFallSpeed = 0f;
            }
            wasGrounded = grounded;

            // Action layer owns the whole body during comet/grapple/supernova/flamewake
            // so the aim-pitch spine bend cannot shear the limbs.
            bool bodyState = bs is Cinderwake.SkillStates.CometDive || bs is Cinderwake.SkillStates.EmberGrapple
                             || bs is Cinderwake.SkillStates.SupernovaRun || bs is Cinderwake.SkillStates.FlameWake;
            float dt = Time.deltaTime;
            // The timers keep counting below zero, and only their sign is read.
            gestureTimer -= dt;
            actionTimer -= dt;
            // Layer priority: action gestures and whole-body states outrank weapon gestures.
            bool actionOn = actionTimer > 0f || bodyState;
            actionOnNow = actionOn;
            // When the action layer is on, the gesture layer is pushed to zero even if its timer
            // is still running.
            Blend(gestureLayer, gestureTimer > 0f && !actionOn, dt);
            Blend(actionLayer, actionOn, dt);
        }

        /// <summary>
        /// Runs after the animator has written the pose, so the added rotation stacks on this
        /// frame's animation instead of being replaced by it.
        /// </summary>
        private void LateUpdate()
        {
            if (dead || body == null || body.inputBank == null) return;
            if (bones == null) bones = GetComponent<CinderwakeBones>();
            if (bones == null || bones.chest == null) return;

            Vector3 aim = body.inputBank.aimDirection;
            // The pitch comes from the aim's vertical part. aim.y = 0.5 gives 30 degrees, and the
            // chest then bends 10.5 degrees.
            float pitch = Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg;
            Vector3 flat = new Vector3(aim.x, 0f, aim.z);
            float yaw = flat.sqrMagnitude > 0.001f ? Vector3.SignedAngle(transform.forward, flat, Vector3.up) : 0f;
            // The yaw is relative to the body's facing. At the 70 degree limit the chest turns 21
            // degrees and the head 31.5.
            yaw = Mathf.Clamp(yaw, -70f, 70f);

            // Aim-pitch is a locomotion enhancement: fade it out during action states (comet/grapple)
            // so it can't shear the model or hide the gesture that just played.
            float aimTarget = actionOnNow ? 0f : 1f;
            // The weights move at 4 per second, so the twist fades fully in or out over 0.25 s.
            pitchW = Mathf.MoveTowards(pitchW, aimTarget, Time.deltaTime * 4f);
            yawW = Mathf.MoveTowards(yawW, aimTarget, Time.deltaTime * 4f);

            Vector3 right = transform.right;
            // Multiplying on the left applies the offset about world axes on top of the animated
            // rotation.
            bones.chest.rotation = Quaternion.AngleAxis(-pitch * 0.35f * pitchW, right) * Quaternion.AngleAxis(yaw * 0.30f * yawW, Vector3.up) * bones.chest.rotation;
            if (bones.head != null)
                bones.head.rotation = Quaternion.AngleAxis(-pitch * 0.35f * pitchW, right) * Quaternion.AngleAxis(yaw * 0.45f * yawW, Vector3.up) * bones.head.rotation;
        }

        /// <summary>
        /// Only skin indices 4 and 5 add effects. Bones that FindDeep cannot find are skipped.
        /// </summary>
        private void AddSkinEffects(int skin)
        {
            // Skin 4: embers on shoulders and chest; skin 5: faint embers on the head
            if (skin == 4)
            {
                foreach (var n in new[] { "Shoulder.L", "Shoulder.R", "Chest" })
                {
                    var t = CinderwakePlugin.FindDeep(transform, n);
                    if (t != null) CinderwakeVFX.Embers(t, 7f, 0.12f, 0.9f, CinderwakeContent.Cyan, 0f, 0.12f, 1.2f);
                }
            }
            else if (skin == 5)
            {
                var hd = CinderwakePlugin.FindDeep(transform, "Head");
                if (hd != null) CinderwakeVFX.Embers(hd, 5f, 0.06f, 1.2f, CinderwakeContent.Core, 0f, 0.3f, 0.2f);
            }
        }

        /// <summary>
        /// Both helpers overwrite their timer instead of extending it, so the latest trigger sets
        /// how long the layer stays on.
        /// </summary>
        private void Gesture(string trigger, float time) { anim.SetTrigger(trigger); gestureTimer = time; }
        private void Action(string trigger, float time) { anim.SetTrigger(trigger); actionTimer = time; }

        private void Blend(int layer, bool on, float dt)
        {
            if (layer < 0) return;
            float w = anim.GetLayerWeight(layer);
            // The weight rises at 14 per second and falls at 5, so it is fully on in about 0.07 s
            // and fully off in 0.2 s.
            anim.SetLayerWeight(layer, Mathf.MoveTowards(w, on ? 1f : 0f, dt * (on ? 14f : 5f)));
        }
    }
}
