/*
 * Drives a short dash that leaves a burning trail. OnEnter picks a unit direction from movement
 * input combined with aim pitch, or from aim alone. It also grants HiddenInvincibility on the
 * server and records the start point. Each tick, the authority moves the body by root motion,
 * while every peer samples foot positions into points. OnExit fires one wide bullet along the
 * straight start-to-end segment, adds heat and exit momentum, swaps the invincibility for
 * WhipBoost, and passes the samples to FlameWakeTrail.Spawn.
 */
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Cinderwake.SkillStates
{
    public class FlameWake : BaseSkillState
    {
        public static float duration = 0.28f;
        public static float speedCoefficient = 6.5f;
        public static float exitMomentum = 1.6f;

        /// <summary>
        /// Foot positions in order: one at entry, one every 0.06 s during the dash, and one at
        /// exit.
        /// </summary>
        private readonly List<Vector3> points = new List<Vector3>();

        private Vector3 dir;
        private Vector3 start;
        private float speed;
        private float sampleTimer;
        /// <summary>
        /// Set only on the server, so OnExit removes only the buff this state added.
        /// </summary>
        private bool hadInvincibility;

        private ParticleSystem embers;
        private TrailRenderer dashTrail;

        public override void OnEnter()
        {
            base.OnEnter();

            start = transform.position;
            dashTrail = CinderwakeContent.AddTrail(transform, 1.1f, 0.3f);

            Vector3 aim = GetAimRay().direction;
            Vector3 move = inputBank != null ? inputBank.moveVector : Vector3.zero;
            move.y = 0f;

            if (move.sqrMagnitude > 0.01f)
            {
                float vertical = Mathf.Clamp(aim.y, -0.95f, 0.95f);
                // The horizontal input is scaled by sqrt(1 - y²) so the result is unit length. For
                // aim y 0.6, horizontal becomes 0.8 and vertical 0.6. The ±0.95 clamp always
                // leaves at least about 0.31 horizontal.
                dir = move.normalized * Mathf.Sqrt(1f - vertical * vertical) + Vector3.up * vertical;
            }
            else
            {
                dir = aim;
            }

            if (characterMotor != null && characterMotor.isGrounded && dir.y < 0f)
                dir.y = 0f;

            if (dir.sqrMagnitude < 0.001f)
                dir = transform.forward;

            dir.Normalize();
            // With moveSpeed 7 this gives 45.5 m/s, or about 12.7 m over the 0.28 s dash.
            speed = moveSpeedStat * speedCoefficient;

            // Ungrounds only for upward dashes, so the motor does not snap back down.
            if (isAuthority && characterMotor != null && dir.y > 0.05f)
                characterMotor.Motor.ForceUnground(0.1f);

            if (NetworkServer.active)
            {
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                hadInvincibility = true;
            }

            points.Add(characterBody.footPosition);

            CinderwakeSounds.Play(CinderwakeSounds.Dash, gameObject);

            CinderwakeVFX.Burst(characterBody.corePosition, 24, 8f, 0.4f, 0.4f, Fx.Cyan, false, 0f, 0.4f, -dir, 40f);

            embers = CinderwakeVFX.Embers(transform, 0f, 0.5f, 0.6f, Fx.Cyan, 10f, 0.6f, 0.6f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor != null)
            {
                // Root motion carries the dash. Velocity is zeroed so gravity or earlier momentum
                // adds nothing.
                characterMotor.rootMotion += dir * speed * Time.fixedDeltaTime;
                characterMotor.velocity = Vector3.zero;

                Vector3 flat = new Vector3(dir.x, 0f, dir.z);
                if (characterDirection != null && flat.sqrMagnitude > 0.01f)
                    characterDirection.forward = flat.normalized;
            }

            // The timer starts at zero, so the first tick also samples, right after the entry
            // point.
            sampleTimer -= Time.fixedDeltaTime;
            if (sampleTimer <= 0f)
            {
                sampleTimer = 0.06f;
                points.Add(characterBody.footPosition);
            }

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            points.Add(characterBody.footPosition);

            if (isAuthority)
            {
                Vector3 travel = transform.position - start;
                float dist = travel.magnitude;

                // Skips the sweep for under 0.5 m of travel, which also avoids dividing by a
                // near-zero distance.
                if (dist > 0.5f)
                {
                    // A single 2.5-radius bullet raised 1 m, reaching 1 m past the end point, so
                    // enemies along the dash line are hit once. World geometry stops it.
                    new BulletAttack
                    {
                        owner = gameObject,
                        weapon = gameObject,
                        origin = start + Vector3.up,
                        aimVector = travel / dist,
                        minSpread = 0f,
                        maxSpread = 0f,
                        bulletCount = 1,
                        maxDistance = dist + 1f,
                        radius = 2.5f,
                        damage = damageStat * Tuning.WakeDamage,
                        force = 200f,
                        isCrit = RollCrit(),
                        procCoefficient = 1f,
                        damageType = DamageType.IgniteOnHit,
                        stopperMask = LayerIndex.world.mask,
                        smartCollision = true,
                        falloffModel = BulletAttack.FalloffModel.None,
                        hitEffectPrefab = CinderwakeContent.hitEffect,
                    }.Fire();
                }

                CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);
                if (heat != null)
                    heat.AddFromSkill(10f);

                if (characterMotor != null)
                    characterMotor.velocity = dir * moveSpeedStat * exitMomentum;
            }

            if (dashTrail != null)
            {
                dashTrail.emitting = false;
                // Detached so the trail stays where it was drawn rather than following the body,
                // then removed after it fades.
                dashTrail.transform.SetParent(null, true);
                UnityEngine.Object.Destroy(dashTrail.gameObject, dashTrail.time + 0.1f);
            }

            if (NetworkServer.active)
            {
                // The HasBuff check avoids removing a buff that is already gone.
                if (hadInvincibility && characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                    characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);

                characterBody.AddTimedBuff(RoR2Content.Buffs.WhipBoost, 3f);
            }

            // Called outside the authority and server checks, with the points each peer sampled
            // itself.
            FlameWakeTrail.Spawn(gameObject, GetTeam(), damageStat, points);

            CinderwakeSounds.Play(CinderwakeSounds.Burn, gameObject);
            CinderwakeVFX.Burst(characterBody.corePosition, 18, 6f, 0.4f, 0.5f, Fx.Cyan, false, 0f, 0.3f, null, 180f);
            CinderwakeVFX.StopAndDestroy(embers, 1.5f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Guarded at PrioritySkill for the first 0.12 s, after which Skill-priority states can
            // cancel the rest.
            return fixedAge < 0.12f ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
        }
    }
}
