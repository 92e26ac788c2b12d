using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Cinderwake.SkillStates
{
    /// <summary>
    /// Consumes all Heat and turns the body into an invulnerable comet (CinderwakeStar) that
    /// runs along the aim or the move keys. Every enemy it touches is burned once; the run
    /// ends in an explosion that grows with the Heat consumed.
    /// </summary>
    public class SupernovaRun : BaseSkillState
    {
        public static float speedCoefficient = 2.5f;
        public static float contactRadius = 3.5f;

        protected virtual float Duration => Tuning.NovaDuration;
        protected virtual float ContactMultiplier => 1f;
        protected virtual float ExplosionMultiplier => 1f;
        protected virtual float ExplosionRadius => 12f;
        protected virtual float StarSize => 1f;

        private readonly HashSet<HealthComponent> touched = new HashSet<HealthComponent>();
        private float heatConsumed;
        private bool hadInvincibility;
        private CinderwakeStar star;
        private Vector3 dir;

        public override void OnEnter()
        {
            base.OnEnter();

            CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);
            heatConsumed = heat != null ? heat.Consume() : 0f;

            // The flag makes sure OnExit removes only the stack this state added.
            if (NetworkServer.active)
            {
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                hadInvincibility = true;
            }

            star = CinderwakeStar.Create(characterBody, StarSize);
            CinderwakeSounds.Play(CinderwakeSounds.NovaStart, gameObject);
            dir = transform.forward;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor != null)
            {
                dir = RunDirection();
                // Velocity is overwritten every tick, so gravity never builds up. Example: move
                // speed 8.5 runs at 21.25 m/s, about 85 m over the 4 s run.
                characterMotor.velocity = dir * moveSpeedStat * speedCoefficient;

                Vector3 flat = new Vector3(dir.x, 0f, dir.z);
                if (characterDirection != null && flat.sqrMagnitude > 0.01f)
                    characterDirection.forward = flat.normalized;
            }

            // Contact damage is dealt on the server, once per enemy per run.
            if (NetworkServer.active)
            {
                foreach (HealthComponent hc in Fx.EnemiesNear(characterBody.corePosition, contactRadius, GetTeam()))
                {
                    if (!touched.Add(hc)) continue;
                    hc.TakeDamage(new DamageInfo
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        damage = damageStat * Tuning.NovaContactDamage * ContactMultiplier,
                        crit = RollCrit(),
                        position = hc.body.corePosition,
                        damageType = DamageType.IgniteOnHit,
                        procCoefficient = 1f,
                    });
                    CinderwakeVFX.Burst(hc.body.corePosition, 14, 10f, 0.2f, 0.35f, Fx.Core, true, 0f, 0.3f, dir, 60f);
                    CinderwakeSounds.Play(CinderwakeSounds.Burn, gameObject);
                }
            }

            if (isAuthority && fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        private Vector3 RunDirection()
        {
            Vector3 aim = GetAimRay().direction;
            Vector3 move = inputBank != null ? inputBank.moveVector : Vector3.zero;
            move.y = 0f;

            // The move keys steer and the aim pitch tilts, as in Flame Wake; with no keys held
            // the comet follows the aim.
            Vector3 d = aim;
            if (move.sqrMagnitude > 0.01f)
            {
                float vertical = Mathf.Clamp(aim.y, -0.95f, 0.95f);
                d = move.normalized * Mathf.Sqrt(1f - vertical * vertical) + Vector3.up * vertical;
            }

            // On the ground the comet runs level, at full speed whatever the pitch: aiming
            // 60 degrees up still runs flat along the ground.
            if (characterMotor.isGrounded)
                d.y = 0f;

            // Aiming straight down with no keys flattens to nothing, so the facing is kept.
            return d.sqrMagnitude > 0.001f ? d.normalized : transform.forward;
        }

        private void Explode(Vector3 pos)
        {
            // Example: 60 Heat gives Lerp(6, 15, 0.6) = 11.4 times the damage stat.
            float coefficient = Mathf.Lerp(Tuning.NovaMinExplosion, Tuning.NovaMaxExplosion, heatConsumed / CinderwakeHeat.Max) * ExplosionMultiplier;
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = damageStat * coefficient,
                baseForce = 2500f,
                position = pos,
                radius = ExplosionRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = RollCrit(),
                procCoefficient = 1f,
                damageType = DamageType.IgniteOnHit,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
            CinderwakeContent.PlayEffect(CinderwakeContent.explosionEffect, pos, ExplosionRadius);
        }

        public override void OnExit()
        {
            // The explosion also goes off when the run is cut short.
            Vector3 pos = characterBody.footPosition;
            if (isAuthority)
            {
                Explode(pos);
                // A little of the comet's momentum carries into the landing.
                if (characterMotor != null)
                    characterMotor.velocity *= 0.25f;
            }

            CinderwakeSounds.Play(CinderwakeSounds.NovaEnd, gameObject);
            Fx.Impact(pos, ExplosionRadius, true);
            Fx.HitPause(characterBody, 0.15f);
            if (star != null)
                star.Collapse();

            if (NetworkServer.active && hadInvincibility && characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Like the skill's own priority: no other skill can cut the run short.
            return InterruptPriority.Death;
        }
    }

    /// <summary>Scepter upgrade: two seconds longer, double contact damage and a bigger, 1.5x explosion.</summary>
    public class CollapsarRun : SupernovaRun
    {
        protected override float Duration => Tuning.NovaDuration + 2f;
        protected override float ContactMultiplier => 2f;
        protected override float ExplosionMultiplier => 1.5f;
        protected override float ExplosionRadius => 18f;
        protected override float StarSize => 1.4f;
    }
}
