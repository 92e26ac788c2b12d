/*
 * Keeps a per-body heat value between 0 and 100. Each physics step raises it while the body moves
 * or is airborne, and drains it after a short standstill. While the wildfire buff is present, heat
 * is pinned at max. Foot positions are then gathered and passed to FlameWakeTrail.Spawn every 0.6
 * s, and on the server the body heals a share of full health per second. Each step also drives an
 * ember aura, an achievement clock for holding max heat, and, on the server, a buff whose stack
 * count mirrors heat in tens. Other code reads it through Get, raises it with Add or AddFromSkill,
 * and empties it with Consume.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace Cinderwake
{
    /// <summary>
    /// The heat meter — the whole risk/reward of the character.
    /// Move to build it, skills can spend it, stand still to bleed it off.
    /// From 50 it is hot (ember aura); under Wildfire it stays at max and lays a burning trail.
    /// </summary>
    public class CinderwakeHeat : MonoBehaviour
    {
        public const float Max = 100f;
        public const float HotThreshold = 50f;

        /// <summary>
        /// Gains are heat per second, scaled by the fixed timestep. GainAir stacks on top of the
        /// ground rate, so sprinting while airborne gives 11.5 per second and fills an empty meter
        /// in about 8.7 s.
        /// </summary>
        public static float GainSprint = 9f, GainMove = 4f, GainAir = 2.5f;
        /// <summary>
        /// Once the body has been still for more than DecayDelay seconds, heat falls by DecayRate
        /// per second, so a full meter empties about 1.8 s after that delay.
        /// </summary>
        public static float DecayDelay = 0.5f, DecayRate = 55f;
        public static float SkillHeatMult = 0.6f;
        public static float MendStolenHeart = 0.02f;

        public float heat;
        private CharacterBody body;
        private float stillTimer, trailTimer;
        private ParticleSystem aura;
        private float maxHold;
        private bool maxHoldRaised;
        private readonly List<Vector3> wildfirePoints = new List<Vector3>();
        private bool Wildfire => CinderwakeContent.wildfireBuff != null && body.HasBuff(CinderwakeContent.wildfireBuff);
        public bool IsHot => heat >= HotThreshold;

        private readonly List<float> refreshTimes = new List<float>();
        /// <summary>
        /// Keeps only calls from the last 12 s. The fifth call inside that window raises the chain
        /// progress and clears the list, so the next raise needs five fresh calls.
        /// </summary>
        public void RegisterJumpRefresh()
        {
            float now = Time.time;
            refreshTimes.Add(now);
            refreshTimes.RemoveAll(t => now - t > 12f);
            if (refreshTimes.Count >= 5)
            {
                refreshTimes.Clear();
                Cinderwake.Achievements.CinderwakeProgress.RaiseRelentlessChain(body);
            }
        }

        public static CinderwakeHeat Get(CharacterBody b) => b != null ? b.GetComponent<CinderwakeHeat>() : null;

        private void Awake() { body = GetComponent<CharacterBody>(); }

        private void FixedUpdate()
        {
            if (body == null) return;
            float dt = Time.fixedDeltaTime;
            var motor = body.characterMotor;
            var vel = motor != null ? motor.velocity : Vector3.zero;
            vel.y = 0f;
            bool airborne = motor != null && !motor.isGrounded;
            // Vertical velocity is zeroed first, so only horizontal speed above 1.5 counts, though
            // any airborne step counts as moving regardless.
            bool moving = vel.magnitude > 1.5f || airborne;

            if (Wildfire)
            {
                heat = Max;
                stillTimer = 0f;
                // Lay the line of fire as he moves; flush one drawn path every ~0.6s
                // so the flames chase him instead of sitting on the start
                trailTimer -= dt;
                if (moving) wildfirePoints.Add(body.footPosition);
                if (trailTimer <= 0f)
                {
                    trailTimer = 0.6f;
                    // A batch with fewer than two points, such as after standing still, spawns no
                    // trail.
                    if (wildfirePoints.Count >= 2)
                        FlameWakeTrail.Spawn(gameObject, body.teamComponent.teamIndex, body.damage * 0.6f, wildfirePoints);
                    wildfirePoints.Clear();
                    // The position just flushed is re-added as the first point of the next batch,
                    // so consecutive trails join without a gap.
                    if (moving) wildfirePoints.Add(body.footPosition);
                }
            }
            else if (moving)
            {
                stillTimer = 0f;
                float gain = body.isSprinting ? GainSprint : GainMove;
                if (airborne) gain += GainAir;
                Add(gain * dt);
            }
            else
            {
                stillTimer += dt;
                // Example: after 0.5 s still, heat 40 loses 55 × 0.02 = 1.1 per 0.02 s step and
                // hits zero in about 0.73 s more.
                if (stillTimer > DecayDelay)
                    heat = Mathf.Max(0f, heat - DecayRate * dt);
            }

            UpdateAura();

            if (Wildfire && NetworkServer.active && body.healthComponent != null && body.healthComponent.alive)
            {
                // Heals MendStolenHeart of full health per second, 2% by default; multiplying by
                // dt spreads it across physics steps.
                if (MendStolenHeart > 0f) body.healthComponent.Heal(body.healthComponent.fullHealth * MendStolenHeart * dt, default(ProcChainMask));
            }

            // Achievement clock: cap the meter for a minute without letting it empty
            if (!Wildfire && heat >= Max - 0.01f)
            {
                // Any step below max or under Wildfire resets the clock and re-arms the raise, so
                // the 60 s must be continuous.
                maxHold += dt;
                if (maxHold >= 60f && !maxHoldRaised)
                {
                    maxHoldRaised = true;
                    Cinderwake.Achievements.CinderwakeProgress.RaiseMaxHeatHeld(body);
                }
            }
            else { maxHold = 0f; maxHoldRaised = false; }

            // Mirror heat into the heat buff, one stack per 10 heat
            if (NetworkServer.active && CinderwakeContent.heatBuff != null)
            {
                // Example: heat 57.9 gives 5 stacks. The count is only written when it differs,
                // avoiding a buff update every step.
                int stacks = Mathf.FloorToInt(heat / 10f);
                if (body.GetBuffCount(CinderwakeContent.heatBuff) != stacks)
                    body.SetBuffCount(CinderwakeContent.heatBuff.buffIndex, stacks);
            }
        }

        private void UpdateAura()
        {
            // Rate climbs from 8 at heat 50 to 48 at 100; heat 75 gives 28. Below 50 it is 0.
            float rate = heat >= HotThreshold ? Mathf.Lerp(8f, 48f, (heat - HotThreshold) / HotThreshold) : 0f;
            if (Wildfire) rate = 110f;
            // The aura is created lazily the first time the rate is positive. It is then kept and
            // set to rate 0 when cool, rather than destroyed.
            if (aura == null && rate > 0f)
                aura = CinderwakeVFX.Embers(transform, 0f, 0.4f, 0.7f, CinderwakeContent.Cyan, 0f, 0.55f, 2f);
            if (aura != null)
            {
                var emission = aura.emission;
                emission.rateOverTime = rate;
            }
        }

        /// <summary>
        /// The aura belongs to this component and is removed along with it.
        /// </summary>
        private void OnDestroy() { if (aura != null) Destroy(aura.gameObject); }

        public void AddFromSkill(float amount) => Add(amount * SkillHeatMult);

        public void Add(float amount)
        {
            float before = heat;
            // Clamped to 0..Max, so negative amounts drain the meter. The sounds fire only on
            // upward crossings of 50 and of max.
            heat = Mathf.Clamp(heat + amount, 0f, Max);
            if (before < HotThreshold && heat >= HotThreshold) CinderwakeSounds.Play(CinderwakeSounds.HeatHot, gameObject);
            if (before < Max && heat >= Max) CinderwakeSounds.Play(CinderwakeSounds.HeatFull, gameObject);
        }

        /// <summary>
        /// Returns the whole meter and zeroes it without playing any sound.
        /// </summary>
        public float Consume()
        {
            float h = heat;
            heat = 0f;
            return h;
        }
    }
}
