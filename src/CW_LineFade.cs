using UnityEngine;

namespace Cinderwake
{
    /// <summary>
    /// Fades a line out over duration and then removes its GameObject. The width thins
    /// linearly and the alpha falls as (1 - t)², so halfway through the line is half as wide
    /// and a quarter as bright.
    /// </summary>
    public class CW_LineFade : MonoBehaviour
    {
        public LineRenderer lr;
        public float duration = 0.3f, width = 0.2f;
        public Color color = Color.white;
        /// <summary>Rings only: above 0 the transform grows out to this radius while fading.</summary>
        public float radius;
        private float age;

        // The fields are filled in after AddComponent, so the first look is set in Start.
        private void Start() { Apply(0f); }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= duration) { Destroy(gameObject); return; }
            Apply(age / duration);
        }

        private void Apply(float t)
        {
            if (lr == null) return;
            float k = 1f - t;
            lr.widthMultiplier = width * k;
            Color c = color;
            c.a *= k * k;
            lr.startColor = lr.endColor = c;
            // Ease-out growth from a quarter of the radius: at t 0.5 the ring is at 0.91 of it.
            if (radius > 0f) transform.localScale = Vector3.one * radius * (1f - 0.75f * k * k * k);
        }
    }
}
