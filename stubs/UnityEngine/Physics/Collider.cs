// Stands in for Unity; not the engine. Colliders: only boxes are tested, as oriented boxes in world space.
namespace UnityEngine
{
    /// <summary>
    /// Collider here has no bounds, Raycast or ClosestPoint members, all of which Unity's Collider
    /// has.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal Box WorldBox()
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            Quaternion r = t.rotation;
            return new Box
            {
                c = t.TransformPoint(center),
                ax = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward },
                e = new Vector3(Mathf.Abs(s.x * size.x), Mathf.Abs(s.y * size.y), Mathf.Abs(s.z * size.z)) * 0.5f,
            };
        }
    }

    internal struct Box
    {
        public Vector3 c, e;
        public Vector3[] ax;

        float Radius(Vector3 l) => e.x * Mathf.Abs(Vector3.Dot(ax[0], l)) + e.y * Mathf.Abs(Vector3.Dot(ax[1], l)) + e.z * Mathf.Abs(Vector3.Dot(ax[2], l));

        public static bool Overlap(Box a, Box b)
        {
            var d = b.c - a.c;
            bool Separates(Vector3 l) => l.sqrMagnitude > 1e-10f && Mathf.Abs(Vector3.Dot(d, l)) > a.Radius(l) + b.Radius(l);
            for (int i = 0; i < 3; i++)
            {
                if (Separates(a.ax[i]) || Separates(b.ax[i])) return false;
                for (int j = 0; j < 3; j++) if (Separates(Vector3.Cross(a.ax[i], b.ax[j]))) return false;
            }
            return true;
        }

        public bool Ray(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var o = origin - c;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float p = Vector3.Dot(o, ax[i]), v = Vector3.Dot(dir, ax[i]);
                if (Mathf.Abs(p) > e[i]) inside = false;
                if (Mathf.Abs(v) < 1e-8f)
                {
                    if (Mathf.Abs(p) > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - p) / v, t2 = (e[i] - p) / v;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; normal = v > 0f ? -ax[i] : ax[i]; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (inside || near < 0f) return false;
            distance = near;
            return true;
        }
    }
}
