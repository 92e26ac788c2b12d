using RoR2;
using UnityEngine;

namespace Cinderwake
{
    /// <summary>Footstep events from the animations: a step sound and a spark puff at the foot,
    /// bigger when sprinting or hot. A short per-foot cooldown keeps double-fires off.</summary>
    public class CinderwakeFootsteps : MonoBehaviour
    {
        private Transform footL, footR;
        private CharacterBody body;
        private float lastL, lastR;

        private void Start()
        {
            // The toe bone is preferred, then the foot bone; if both are missing,
            // body.footPosition is used.
            footL = CinderwakePlugin.FindDeep(transform, "Toes.L") ?? CinderwakePlugin.FindDeep(transform, "Foot.L");
            footR = CinderwakePlugin.FindDeep(transform, "Toes.R") ?? CinderwakePlugin.FindDeep(transform, "Foot.R");
            var cm = GetComponentInParent<CharacterModel>();
            if (cm != null) body = cm.body;
        }

        // Animation event hook; side is "L" for the left foot, anything else for the right.
        public void CW_Footstep(string side)
        {
            if (body == null || body.characterMotor == null || !body.characterMotor.isGrounded) return;
            bool left = side == "L";
            float now = Time.time;
            // Left and right cool down separately, so two events on the same foot within 0.18 s
            // make only one step.
            if (left) { if (now - lastL < 0.18f) return; lastL = now; }
            else { if (now - lastR < 0.18f) return; lastR = now; }

            var f = left ? footL : footR;
            var pos = f != null ? f.position : body.footPosition;
            // Keeps the puff no more than 5 cm above the body's foot position, even when the bone
            // is raised mid-stride.
            pos.y = Mathf.Min(pos.y, body.footPosition.y + 0.05f);

            CinderwakeSounds.Play(CinderwakeSounds.Footstep, body.gameObject);
            var heat = CinderwakeHeat.Get(body);
            bool hot = heat != null && heat.IsHot;
            float scale = body.isSprinting ? 1.4f : 1f;
            // Example: hot and sprinting gives (int)(10 × 1.4) = 14 particles; cold and walking
            // gives 5.
            CinderwakeVFX.Burst(pos, (int)((hot ? 10 : 5) * scale), 2.2f * scale, 0.16f, hot ? 0.55f : 0.35f,
                CinderwakeContent.Cyan, false, -0.4f, 0.08f, Vector3.up, 70f);
        }
    }
}
