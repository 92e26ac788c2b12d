// Stand-in for the Unity engine (UnityEngine): box and sphere colliders, rays and Physics queries (ray/box and ray/sphere maths); a plain engine, not a renderer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has UseGlobal and Collide. Colliders in this stub have no trigger flag,
    /// and the value passed to Raycast is never read.
    /// </summary>
    public enum QueryTriggerInteraction { Ignore }

    public struct Ray
    {
        private Vector3 dir;
        public Vector3 origin;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 direction => dir;
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public virtual Vector3 ClosestPoint(Vector3 p) => transform.position;

        // Entry distance along a unit direction, or false when missed or starting inside.
        internal virtual bool Hit(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        // Oriented box: the transform's rotation and lossy scale, in its local frame.
        internal override bool Hit(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 lo = transform.InverseTransformPoint(o), ld = transform.InverseTransformVector(d), s = transform.lossyScale;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            float sign = 1f;
            for (int i = 0; i < 3; i++)
            {
                float h = size[i] * 0.5f;
                if (Mathf.Abs(ld[i]) < 1e-12f)
                {
                    if (Mathf.Abs(lo[i]) > h) return false;
                    continue;
                }
                float t1 = (-h - lo[i]) / ld[i], t2 = (h - lo[i]) / ld[i];
                if (t1 > t2) { float k = t1; t1 = t2; t2 = k; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = ld[i] > 0f ? -1f : 1f; }
                tmax = Mathf.Min(tmax, t2);
            }
            if (tmax < tmin || tmin < 0f) return false;
            t = tmin;
            var n = Vector3.zero;
            n[axis] = sign * Mathf.Sign(s[axis]);
            normal = (transform.rotation * n).normalized;
            return true;
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p), h = size * 0.5f;
            return transform.TransformPoint(Vector3.Max(-h, Vector3.Min(h, l)));
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        private float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        internal override bool Hit(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 c = transform.position, oc = o - c;
            float r = WorldRadius, b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            if (t < 0f) return false;
            normal = (o + d * t - c).normalized;
            return true;
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = transform.position, v = p - c;
            float r = WorldRadius;
            return v.magnitude <= r ? p : c + v.normalized * r;
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Live(int mask)
        {
            // Colliders have no enabled flag in this stub, unlike Unity, so only the destroyed
            // flag, the layer and the active hierarchy filter them.
            foreach (var c in Host.colliders.ToArray())
                if (!c.destroyed && (mask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy)
                    yield return c;
        }

        private static List<RaycastHit> Cast(Vector3 o, Vector3 d, float max, int mask)
        {
            d = d.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Live(mask))
                if (c.Hit(o, d, out float t, out var n) && t <= max)
                    hits.Add(new RaycastHit { point = o + d * t, normal = n, distance = t, collider = c });
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction q) =>
            First(Cast(origin, direction, maxDistance, layerMask), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction q) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Live(layerMask).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
