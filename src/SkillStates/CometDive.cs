/*
 * Drives a downward dive attack that ends in a ground blast. On entry, a grounded authority
 * character gets a short upward hop. After a brief wait, a dive direction is taken once from the
 * aim and forced downward. That direction then sets the velocity every tick until the body lands
 * or the dive times out. Impact fires a blast at the feet, which on a hit restores jumps and adds
 * heat, and OnExit plays landing effects only when the body is down and always tears down the
 * embers and trail it created.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;

namespace Cinderwake.SkillStates
{
    public class CometDive : BaseSkillState
    {
        public static float hopTime = 0.22f;
        public static float maxDiveTime = 1.6f;
        public static float diveSpeed = 60f;

        /// <summary>
        /// Set only when OnEnter applied the hop; it stretches the wait before the dive direction
        /// locks in from 0.05 s to hopTime.
        /// </summary>
        private bool hopped;
        private bool diving;
        /// <summary>
        /// Keeps Impact to a single run. It also tells OnExit a blast happened, which picks the
        /// longer hit pause.
        /// </summary>
        private bool impacted;
        private float diveStart;
        /// <summary>
        /// Fixed once when the dive starts and reused every tick, so turning the camera mid-dive
        /// does not steer it.
        /// </summary>
        private Vector3 dir;

        private ParticleSystem embers;
        private TrailRenderer trail;

        public override void OnEnter()
        {
            base.OnEnter();

            // ForceUnground stops the motor from snapping back to the ground for 0.1 s, so the 20
            // upward speed can lift off. The horizontal velocity is kept.
            if (isAuthority && characterMotor != null && characterMotor.isGrounded)
            {
                hopped = true;
                characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.velocity = new Vector3(characterMotor.velocity.x, 20f, characterMotor.velocity.z);
            }

            CinderwakeSounds.Play(CinderwakeSounds.DiveStart, gameObject);

            // Created on every peer with no authority check, so all players see them. OnExit must
            // destroy both.
            embers = CinderwakeVFX.Embers(transform, 90f, 0.45f, 0.5f, Fx.Cyan, 6f, 0.5f, 0.6f);
            trail = CinderwakeContent.AddTrail(transform, 1.1f, 0.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Everything below, including Impact and the state change, runs only on the authority.
            if (!isAuthority || characterMotor == null)
                return;

            if (!diving && fixedAge >= (hopped ? hopTime : 0.05f))
            {
                diving = true;
                diveStart = fixedAge;

                Vector3 aim = GetAimRay().direction;
                // Caps the vertical part at -0.55 so the dive always heads down. For example, aim
                // (0.8, 0.6, 0) becomes (0.8, -0.55, 0), which normalizes to about (0.824, -0.567,
                // 0).
                aim.y = Mathf.Min(aim.y, -0.55f);
                dir = aim.normalized;
            }

            if (!diving)
                return;

            // Overwritten each tick, so gravity and air control cannot bend the path.
            characterMotor.velocity = dir * diveSpeed;

            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            // A near-vertical dive has no usable horizontal part, so facing is left as it was.
            if (characterDirection != null && flat.sqrMagnitude > 0.001f)
                characterDirection.forward = flat.normalized;

            float diveAge = fixedAge - diveStart;

            // A contact in the first 0.05 s of diving is ignored. The 1.6 s cap triggers the blast
            // even in mid-air.
            if ((characterMotor.isGrounded && diveAge > 0.05f) || diveAge > maxDiveTime)
            {
                Impact();
                outer.SetNextStateToMain();
            }
        }

        private void Impact()
        {
            if (impacted)
                return;

            impacted = true;

            CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);
            Vector3 pos = characterBody.footPosition;

            // Radius 9 with no falloff, so every target inside takes full damage. It ignites only
            // while heat reports hot.
            BlastAttack.Result result = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = damageStat * Tuning.CometDamage,
                baseForce = 1500f,
                position = pos,
                radius = 9f,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = RollCrit(),
                procCoefficient = 1f,
                damageType = heat != null && heat.IsHot ? DamageType.IgniteOnHit : DamageType.Generic,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();

            CinderwakeContent.PlayEffect(CinderwakeContent.explosionEffect, pos, 9f);

            if (result.hitCount > 0)
            {
                // A hit resets jumpCount to zero, giving all jumps back.
                characterMotor.jumpCount = 0;

                if (heat != null)
                {
                    heat.AddFromSkill(20f);
                    heat.RegisterJumpRefresh();
                }
            }

            // Stops the 60-speed dive from carrying into the next state.
            characterMotor.velocity = Vector3.zero;
        }

        public override void OnExit()
        {
            // impacted is set only on the authority, so other peers rely on isGrounded alone to
            // decide whether to play landing effects.
            bool grounded = impacted || (characterMotor != null && characterMotor.isGrounded);
            Vector3 pos = characterBody != null ? characterBody.footPosition : transform.position;

            if (grounded)
            {
                Fx.Impact(pos, 9f, true);
                Fx.HitPause(characterBody, impacted ? 0.12f : 0.06f);

                CinderwakeSounds.Play(CinderwakeSounds.DiveImpact, gameObject);
                CinderwakeSounds.Play(CinderwakeSounds.Burn, gameObject);
            }

            CinderwakeVFX.StopAndDestroy(embers, 1.5f);

            if (trail != null)
            {
                trail.emitting = false;
                // The delay of trail.time plus 0.1 s lets segments already drawn fade out before
                // removal.
                UnityEngine.Object.Destroy(trail.gameObject, trail.time + 0.1f);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only interrupts of PrioritySkill or higher can cut the dive short.
            return InterruptPriority.PrioritySkill;
        }
    }
}
