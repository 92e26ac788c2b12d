/*
 * Runs a three-step combo with step cycling 0, 1, 2. Step 2 is a finisher: it lasts longer and
 * hits harder, wider and with more force, and it always ignites. Each state fires once at
 * fireTime. The hit on every peer plays effects, but only the authority deals damage and adds
 * heat. When the duration ends, the authority chains into the next step while primary is held, or
 * returns to main. step is sent over the network so remote peers play the right variant.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Cinderwake.SkillStates
{
    public class FlickerStrikes : BaseSkillState
    {
        public static float baseDuration = 0.62f;
        public static float heavyDuration = 0.8f;
        public static float range = 11f;

        public int step;

        private float duration;
        private float fireTime;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();

            // Both times shrink with attack speed. At attack speed 1.5, step 2 lasts 0.8 / 1.5 ≈
            // 0.533 s and fires at about 0.352 s.
            duration = (step == 2 ? heavyDuration : baseDuration) / attackSpeedStat;
            fireTime = duration * (step == 2 ? 0.66f : 0.64f);

            StartAimMode(2f, false);

            CinderwakeSounds.Play(step == 2 ? CinderwakeSounds.SwingHeavy : CinderwakeSounds.Swing, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs on every peer for sounds and effects; the damage inside Fire is authority-only.
            if (!fired && fixedAge >= fireTime)
            {
                fired = true;
                Fire();
            }

            if (fixedAge >= duration && isAuthority)
            {
                if (inputBank != null && inputBank.skill1.down)
                {
                    // Wraps from the finisher back to step 0.
                    outer.SetNextState(new FlickerStrikes { step = (step + 1) % 3 });
                    return;
                }

                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            bool finisher = step == 2;
            Ray aim = GetAimRay();

            bool hit;
            Vector3 impactPoint = Fx.AimPoint(aim, range, out hit);
            Vector3 from = CinderwakeBones.HandPos(characterBody, false);

            CinderwakeSounds.Play(CinderwakeSounds.Crack, gameObject);

            // Pauses only when the aim would hit an enemy with the same radius the bullet uses, so
            // misses don't stutter.
            if (Fx.AimHitsEnemy(characterBody, aim, range, finisher ? 1.6f : 1.1f))
                Fx.HitPause(characterBody, finisher ? 0.13f : 0.07f);

            CinderwakeVFX.Tracer(from, impactPoint, finisher ? 0.35f : 0.2f, 0.18f, Fx.Cyan);
            CinderwakeVFX.Burst(impactPoint, finisher ? 26 : 14, 14f, 0.16f, 0.3f, Fx.Core, true, 0f, 0.1f, aim.direction * -1f, 55f);
            CinderwakeVFX.Burst(impactPoint, 10, 3f, 0.4f, 0.5f, Fx.Cyan, false, -0.2f, 0.3f, null, 180f);

            if (finisher)
            {
                CinderwakeSounds.Play(CinderwakeSounds.Burn, gameObject);
                CinderwakeVFX.Ring(impactPoint, 3f, 0.3f, Fx.Cyan, 0.25f);
                CinderwakeVFX.Flash(impactPoint, 6f, 4f, 0.25f, Fx.Cyan);
            }

            if (!isAuthority)
                return;

            CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);
            // The finisher always ignites; the other steps ignite only while heat reports hot.
            bool hot = finisher || (heat != null && heat.IsHot);

            new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aim.origin,
                aimVector = aim.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damageStat * (finisher ? Tuning.FlickerFinisherDamage : Tuning.FlickerDamage),
                force = finisher ? 900f : 300f,
                isCrit = RollCrit(),
                radius = finisher ? 1.6f : 1.1f,
                maxDistance = range,
                smartCollision = true,
                procCoefficient = 1f,
                damageType = hot ? DamageType.IgniteOnHit : DamageType.Generic,
                falloffModel = BulletAttack.FalloffModel.None,
                stopperMask = LayerIndex.world.mask,
                hitEffectPrefab = CinderwakeContent.hitEffect,
            }.Fire();

            if (heat != null)
                heat.AddFromSkill(3f);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Higher-priority guard until the hit has fired, so Skill-priority states cannot
            // cancel the swing before damage.
            return fixedAge < fireTime ? InterruptPriority.PrioritySkill : InterruptPriority.Skill;
        }

        /// <summary>
        /// Reads must mirror writes: one Int32 after the base data.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }
}
