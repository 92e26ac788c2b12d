/*
 * Runs a two-use skill whose state lives in a CinderwakeAnchor component on the body. A use with
 * no anchor set places one at the feet and refunds the stock. The next use teleports back to that
 * anchor: it heals on the server and, on the authority, blasts both the departure and arrival
 * points, then clears the anchor. Either way, the state holds for duration before returning to
 * main.
 */
using EntityStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Cinderwake.SkillStates
{
    public class EmberAnchor : BaseSkillState
    {
        public static float duration = 0.3f;

        /// <summary>
        /// Set only when the teleport branch runs.
        /// </summary>
        public bool teleported;

        public override void OnEnter()
        {
            base.OnEnter();

            CinderwakeAnchor anchor = characterBody.GetComponent<CinderwakeAnchor>();

            // With no component nothing happens, but FixedUpdate still ends the state after
            // duration.
            if (anchor == null)
                return;

            if (anchor.HasAnchor)
            {
                teleported = true;

                Vector3 from = characterBody.footPosition;
                Vector3 to = anchor.position;

                Fx.Impact(from, 7f, true);
                Fx.Impact(to, 7f, true);
                CinderwakeVFX.Tracer(from + Vector3.up, to + Vector3.up, 0.6f, 0.4f, Fx.Cyan);

                CinderwakeSounds.Play(CinderwakeSounds.Teleport, gameObject);
                CinderwakeSounds.Play(CinderwakeSounds.DiveImpact, gameObject);

                // Heals only on the server, by the fraction Tuning.LanternMend of full health.
                if (NetworkServer.active && healthComponent != null)
                    healthComponent.Heal(healthComponent.fullHealth * Tuning.LanternMend, default(ProcChainMask), true);

                if (isAuthority)
                {
                    // The first blast uses the position before the move and the second uses the
                    // position after it, so both ends are hit.
                    Blast(from);

                    // Moves through the motor so its internal position agrees. The 0.5 lift keeps
                    // the feet clear of the ground at the anchor point.
                    if (characterMotor != null)
                        characterMotor.Motor.SetPosition(to + Vector3.up * 0.5f, true);
                    else
                        transform.position = to + Vector3.up * 0.5f;

                    Blast(to);

                    if (characterMotor != null)
                        characterMotor.velocity = Vector3.zero;

                    CinderwakeHeat heat = CinderwakeHeat.Get(characterBody);
                    if (heat != null)
                        heat.AddFromSkill(15f);
                }

                // Runs on every peer, so the next use places a fresh anchor.
                anchor.Clear();
            }
            else
            {
                anchor.Place(characterBody.footPosition);

                CinderwakeSounds.Play(CinderwakeSounds.Burn, gameObject);

                // Refunds the charge, so placing an anchor does not consume a use.
                if (isAuthority && activatorSkillSlot != null)
                    activatorSkillSlot.AddOneStock();
            }
        }

        private void Blast(Vector3 pos)
        {
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = damageStat * Tuning.AnchorDamage,
                baseForce = 800f,
                position = pos,
                radius = 7f,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = RollCrit(),
                procCoefficient = 1f,
                damageType = DamageType.IgniteOnHit,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Holds for 0.3 s whichever branch ran, including the case with no component.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
