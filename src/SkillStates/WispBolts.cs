/*
 * Fires repeating bolts from the other hand. Each state's length shrinks as heat rises. A shot
 * fires at a quarter of the duration, and a new state follows while primary is held. Effects play
 * on every peer; the damage, spread bloom and heat gain happen only on the authority.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace Cinderwake.SkillStates
{
    public class WispBolts : BaseSkillState
    {
        public static float baseDuration = 0.34f;
        public static float range = 90f;
        public static float damageCoefficient = 1.25f;

        private float duration;
        private float fireTime;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();

            CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);
            // Higher heat shortens the cycle by up to 35%. At heat equal to Max, spool is 0.65, so
            // at attack speed 1 the state lasts 0.34 × 0.65 = 0.221 s; with no heat component it
            // stays at 1.
            float spool = heat != null ? 1f - 0.35f * (heat.heat / CinderwakeHeat.Max) : 1f;

            duration = baseDuration * spool / attackSpeedStat;
            // Fires early in the cycle, so most of the duration is recovery before the next bolt.
            fireTime = duration * 0.25f;

            StartAimMode(2f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!fired && fixedAge >= fireTime)
            {
                fired = true;
                Fire();
            }

            // Holding primary restarts the state, which recomputes spool from the current heat.
            if (fixedAge >= duration && isAuthority)
            {
                if (inputBank != null && inputBank.skill1.down)
                {
                    outer.SetNextState(new WispBolts());
                    return;
                }

                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            Ray aim = GetAimRay();

            bool hit;
            Vector3 impactPoint = Fx.AimPoint(aim, range, out hit);
            Vector3 from = CinderwakeBones.HandPos(characterBody, true);

            CinderwakeSounds.Play(CinderwakeSounds.Bolt, gameObject);
            CinderwakeVFX.Tracer(from, impactPoint, 0.28f, 0.14f, Fx.Cyan);
            CinderwakeVFX.Burst(from, 6, 4f, 0.3f, 0.25f, Fx.Cyan, false, 0f, 0.05f, null, 180f);

            if (hit)
                CinderwakeVFX.Burst(impactPoint, 12, 9f, 0.2f, 0.35f, Fx.Core, true, 0f, 0.1f, aim.direction * -1f, 60f);

            if (!isAuthority)
                return;

            CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);

            // Spread uses the current bloom angle, and damage falls off with distance through
            // DefaultBullet. The bolt ignites only while heat reports hot.
            new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aim.origin,
                aimVector = aim.direction,
                minSpread = 0f,
                maxSpread = characterBody.spreadBloomAngle,
                bulletCount = 1,
                damage = damageStat * Tuning.WispDamage,
                force = 150f,
                isCrit = RollCrit(),
                radius = 0.4f,
                maxDistance = range,
                smartCollision = true,
                procCoefficient = 1f,
                damageType = heat != null && heat.IsHot ? DamageType.IgniteOnHit : DamageType.Generic,
                falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                hitEffectPrefab = CinderwakeContent.hitEffect,
            }.Fire();

            // Bloom grows after each shot, so sustained fire spreads wider than the first bolt.
            characterBody.AddSpreadBloom(0.4f);

            if (heat != null)
                heat.AddFromSkill(1.5f);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Skill priority throughout, so higher-priority skills can cut a bolt off at any
            // point.
            return InterruptPriority.Skill;
        }
    }
}
