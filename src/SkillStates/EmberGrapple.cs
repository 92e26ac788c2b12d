/*
 * Implements a grappling line that pulls the character toward the aimed point. OnEnter raycasts
 * once against world geometry and precise hurtboxes. A hit fixes the target and whether it belongs
 * to an enemy team; a miss picks a point partway along the ray for the visual only. Each tick the
 * line grows from the hand to the target over throwTime, with a crack and burst on the tick it
 * arrives. On the authority, a miss ends the state after 0.25 s; otherwise the body is slowed
 * during the throw, pulled at pullSpeed until close or timed out, and then Arrive adds a hop and,
 * against an enemy, a blast, a jump reset and heat.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;

namespace Cinderwake.SkillStates
{
    public class EmberGrapple : BaseSkillState
    {
        public static float range = 45f;
        public static float pullSpeed = 58f;
        public static float maxPullTime = 1.1f;
        public static float throwTime = 0.12f;

        private Vector3 target;
        private bool hasTarget;
        /// <summary>
        /// True only when the hit collider is a hurtbox whose body is on a different team from the
        /// caster.
        /// </summary>
        private bool hitEnemy;
        private bool arrived;

        private LineRenderer line;
        private ParticleSystem embers;

        public override void OnEnter()
        {
            base.OnEnter();

            Ray aim = GetAimRay();

            int mask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            RaycastHit hit;

            // QueryTriggerInteraction.Ignore skips trigger volumes, so only solid geometry and
            // hurtboxes count.
            hasTarget = Physics.Raycast(aim, out hit, range, mask, QueryTriggerInteraction.Ignore);

            if (hasTarget)
            {
                target = hit.point;

                HurtBox box = hit.collider != null ? hit.collider.GetComponent<HurtBox>() : null;
                hitEnemy = box != null && box.healthComponent != null && box.healthComponent.body != null && box.healthComponent.body.teamComponent.teamIndex != GetTeam();
            }
            else
            {
                // A miss puts the target 45 × 0.4 = 18 m along the ray. It is used only to draw
                // the line.
                target = aim.GetPoint(range * 0.4f);
            }

            // Created on every peer and not parented to the body, so OnExit must destroy it.
            GameObject lineObj = new GameObject("CW_GrappleLine");
            line = lineObj.AddComponent<LineRenderer>();
            line.material = CinderwakeContent.GlowMaterial;
            line.positionCount = 2;
            line.widthMultiplier = 0.12f;
            line.startColor = Fx.Core;
            line.endColor = Fx.Cyan;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            embers = CinderwakeVFX.Embers(transform, 40f, 0.35f, 0.4f, Fx.Cyan, 4f, 0.4f, 0.6f);

            CinderwakeSounds.Play(CinderwakeSounds.Swing, gameObject);

            if (isAuthority && characterMotor != null)
                characterMotor.Motor.ForceUnground(0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (line != null)
            {
                Vector3 from = CinderwakeBones.HandPos(characterBody, false);
                // Runs from 0 to 1 over the throw; at fixedAge 0.06 with throwTime 0.12 the line
                // reaches halfway.
                float progress = Mathf.Clamp01(fixedAge / throwTime);

                line.SetPosition(0, from);
                line.SetPosition(1, Vector3.Lerp(from, target, progress));
            }

            // True only on the first tick at or past throwTime, because the age one step earlier
            // was still below it. This plays once on every peer.
            if (fixedAge >= throwTime && fixedAge - Time.fixedDeltaTime < throwTime)
            {
                CinderwakeSounds.Play(CinderwakeSounds.Crack, gameObject);
                CinderwakeVFX.Burst(target, 16, 10f, 0.2f, 0.35f, Fx.Core, true, 0f, 0.1f, null, 180f);
            }

            if (!isAuthority)
                return;

            if (!hasTarget)
            {
                // A miss produces no pull; the state just ends after 0.25 s.
                if (fixedAge > 0.25f)
                    outer.SetNextStateToMain();

                return;
            }

            if (fixedAge < throwTime)
            {
                if (characterMotor != null)
                    characterMotor.velocity *= 0.8f;

                return;
            }

            Vector3 toT = target - characterBody.corePosition;
            // An enemy target stops the pull 3.5 m short rather than 2 m, measured from the body
            // core.
            float stop = hitEnemy ? 3.5f : 2f;

            // Also ends after throwTime plus maxPullTime, which is 1.22 s, if the target is never
            // reached.
            if (toT.magnitude <= stop || fixedAge > throwTime + maxPullTime)
            {
                Arrive();
                outer.SetNextStateToMain();
                return;
            }

            if (characterMotor != null)
                characterMotor.velocity = toT.normalized * pullSpeed;

            if (characterDirection != null)
            {
                Vector3 flat = toT;
                flat.y = 0f;

                if (flat.sqrMagnitude > 0.01f)
                    characterDirection.forward = flat.normalized;
            }
        }

        private void Arrive()
        {
            // Guards against a second run.
            if (arrived)
                return;

            arrived = true;

            if (characterMotor != null)
                characterMotor.velocity = characterMotor.velocity * 0.35f + Vector3.up * 8f;

            if (hitEnemy)
            {
                CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);

                // Centred on the hit point, not on the character. bonusForce adds a fixed upward
                // shove on top of the radial force.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    baseDamage = damageStat * Tuning.GrappleDamage,
                    baseForce = 1200f,
                    bonusForce = Vector3.up * 1500f,
                    position = target,
                    radius = 5f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = RollCrit(),
                    procCoefficient = 1f,
                    damageType = DamageType.IgniteOnHit,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                }.Fire();

                if (characterMotor != null)
                    characterMotor.jumpCount = 0;

                if (heat != null)
                {
                    heat.AddFromSkill(15f);
                    heat.RegisterJumpRefresh();
                }
            }
        }

        public override void OnExit()
        {
            if (hasTarget)
            {
                // Runs on all peers. An enemy hit shows a 5 m impact at the target; a terrain hit
                // shows a smaller one at the feet.
                Fx.Impact(hitEnemy ? target : characterBody.footPosition, hitEnemy ? 5f : 2.5f, hitEnemy);

                if (hitEnemy)
                    CinderwakeSounds.Play(CinderwakeSounds.DiveImpact, gameObject);
            }

            if (line != null)
                Destroy(line.gameObject);

            CinderwakeVFX.StopAndDestroy(embers, 1.5f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
