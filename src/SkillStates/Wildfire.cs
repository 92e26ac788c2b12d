using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Cinderwake.SkillStates
{
    /// <summary>
    /// Stolen Heart: a short cast that lets the heart burn for WildfireDuration seconds. The
    /// state only grants the buffs; while the Wildfire buff is on, CinderwakeHeat locks Heat at
    /// max, heals and lays the burning trails.
    /// </summary>
    public class Wildfire : BaseSkillState
    {
        // 26 frames at 30 fps, the length of the anim driver's "ignite" action.
        public static float duration = 26f / 30f;

        protected virtual float BuffDuration => Tuning.WildfireDuration;
        protected virtual bool ExtraSpeed => false;

        public override void OnEnter()
        {
            base.OnEnter();

            // Buffs are server-side. WhipBoost is the speed, timed to end with Wildfire.
            if (NetworkServer.active)
            {
                float time = BuffDuration;
                if (CinderwakeContent.wildfireBuff != null)
                    characterBody.AddTimedBuff(CinderwakeContent.wildfireBuff, time);
                characterBody.AddTimedBuff(RoR2Content.Buffs.WhipBoost, time);
                if (ExtraSpeed)
                    characterBody.AddTimedBuff(RoR2Content.Buffs.CloakSpeed, time);
            }

            CinderwakeSounds.Play(CinderwakeSounds.Burn, gameObject);

            Vector3 core = characterBody.corePosition;
            CinderwakeVFX.Burst(core, 40, 6f, 0.35f, 0.7f, Fx.Cyan, false, -0.4f, 0.6f);
            CinderwakeVFX.Burst(core, 24, 12f, 0.16f, 0.3f, Fx.Core, true, 0f, 0.3f);
            CinderwakeVFX.Ring(characterBody.footPosition + Vector3.up * 0.05f, 4f, 0.5f, Fx.Cyan, 0.35f);
            CinderwakeVFX.Flash(core, 8f, 5f, 0.5f, Fx.Cyan);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Heartfire, the scepter upgrade: six seconds longer, and Cloaked speed on top of the whip
    /// boost: +30% and +40% make 1.7x move speed instead of 1.3x.
    /// </summary>
    public class Inferno : Wildfire
    {
        protected override float BuffDuration => Tuning.WildfireDuration + 6f;
        protected override bool ExtraSpeed => true;
    }
}
