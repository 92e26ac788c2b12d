using UnityEngine;

namespace Cinderwake
{
    /// <summary>Selection-screen intro: plays the intro animation, cracks the whip at a fixed moment
    /// with sparks, a ground ring and a flash, then blends the action layer back out.</summary>
    public class CinderwakeDisplayIntro : MonoBehaviour
    {
        private Animator anim;
        private float t;
        private bool started, cracked;
        private Transform tip;
        private int layer = -1;
        /// <summary>
        /// In seconds; CrackTime is exactly half of Hold.
        /// </summary>
        private const float Hold = 1.7333333f, CrackTime = 0.8666667f;

        /// <summary>
        /// Re-enabling replays the whole intro, crack included.
        /// </summary>
        private void OnEnable() { t = 0f; started = false; cracked = false; }

        private void Update()
        {
            // Setup waits for the first Update. Without an Animator nothing plays and t never
            // advances.
            if (anim == null)
            {
                anim = GetComponent<Animator>();
                if (anim == null) return;
                layer = anim.GetLayerIndex("Action");
                tip = CinderwakePlugin.FindDeep(transform, "Whip.8");
            }
            var pos = transform.position;

            if (!started)
            {
                started = true;
                anim.SetTrigger("intro");
                if (layer >= 0) anim.SetLayerWeight(layer, 1f);
                CinderwakeVFX.Burst(pos + Vector3.up * 0.2f, 24, 2.5f, 0.3f, 1.1f, CinderwakeContent.Cyan, false, -0.6f, 0.5f);
            }
            t += Time.deltaTime;

            // The crack: sound, sparks at the whip tip, a ring on the ground and a flash
            if (!cracked && t >= CrackTime)
            {
                cracked = true;
                // If the whip tip bone is missing, the crack happens 2.5 m above the root.
                var tipPos = tip != null ? tip.position : pos + Vector3.up * 2.5f;
                CinderwakeSounds.Play(CinderwakeSounds.Crack, gameObject);
                CinderwakeVFX.Burst(tipPos, 30, 12f, 0.16f, 0.35f, CinderwakeContent.Core, true, 0f, 0.1f);
                CinderwakeVFX.Ring(pos, 2.6f, 0.6f, CinderwakeContent.Cyan, 0.3f);
                CinderwakeVFX.Flash(pos + Vector3.up * 1.2f, 6f, 4f, 0.6f, CinderwakeContent.Cyan);
            }

            // The layer holds at full weight until Hold, then drops 3 per second, reaching 0 about
            // 0.33 s later. The script switches itself off 0.5 s after Hold.
            if (layer >= 0) anim.SetLayerWeight(layer, t < Hold ? 1f : Mathf.Max(0f, 1f - (t - Hold) * 3f));
            if (t > Hold + 0.5f) enabled = false;   // intro finished; plain idle resumes
        }
    }
}
