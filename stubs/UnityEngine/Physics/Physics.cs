// Stands in for Unity; not the engine. Physics queries and the fixed step: forces, gravity and drag, trigger events; no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static void HostReset() { gravity = new Vector3(0f, -9.81f, 0f); ignored.Clear(); touching.Clear(); }
        static (Collider, Collider) Pair(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        static IEnumerable<T> Live<T>() where T : Component => Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).Where(c => !c.destroyed).ToList();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Pair(collider1, collider2)); else ignored.Remove(Pair(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignored.Contains(Pair(collider1, collider2));

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            bool found = false;
            foreach (var c in Live<BoxCollider>())
            {
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0 || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                if (c.WorldBox().Ray(origin, dir, out float t, out Vector3 n) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
                    found = true;
                }
            }
            return found;
        }

        public static void Simulate(float step)
        {
            var moves = new List<(Rigidbody body, Vector3 pos, Quaternion rot, bool moved)>();
            foreach (var rb in Live<Rigidbody>())
            {
                var t = rb.transform;
                Vector3 pos = rb.movePosition ?? t.position;
                Quaternion rot = rb.moveRotation ?? t.rotation;
                bool moved = rb.movePosition.HasValue || rb.moveRotation.HasValue;
                if (!rb.isKinematic)
                {
                    rb.velocity += (rb.acceleration + (rb.useGravity ? gravity : Vector3.zero)) * step + rb.velocityChange;
                    rb.velocity *= Mathf.Max(0f, 1f - step * rb.drag);
                    rb.angularVelocity *= Mathf.Max(0f, 1f - step * rb.angularDrag);
                    // A body left to itself sleeps once its mass-normalized kinetic energy falls below sleepThreshold.
                    if (rb.acceleration.sqrMagnitude + rb.velocityChange.sqrMagnitude == 0f && !rb.useGravity && (rb.velocity.sqrMagnitude + rb.angularVelocity.sqrMagnitude) * 0.5f < rb.sleepThreshold)
                        rb.velocity = rb.angularVelocity = Vector3.zero;
                    pos += rb.velocity * step;
                    // Angular velocity is integrated without a cap here, unlike Unity, where
                    // Rigidbody.maxAngularVelocity limits spin to 7 rad/s by default.
                    float w = rb.angularVelocity.magnitude;
                    if (w > 0f) rot = Quaternion.AngleAxis(w * step * Mathf.Rad2Deg, rb.angularVelocity / w) * rot;
                    moved |= w > 0f || rb.velocity.sqrMagnitude > 0f;
                }
                rb.movePosition = null; rb.moveRotation = null;
                rb.acceleration = rb.velocityChange = Vector3.zero;
                if (moved || !rb.isKinematic) moves.Add((rb, pos, rot, moved));
            }
            foreach (var m in moves.OrderBy(m => Depth(m.body.transform)))
                if (m.moved || m.body.transform.position != m.pos || m.body.transform.rotation != m.rot) m.body.transform.SetPositionAndRotation(m.pos, m.rot);

            var boxes = Live<BoxCollider>().Where(c => c.enabled).Select(c => (c, box: c.WorldBox(), rb: c.attachedRigidbody)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var (a, b) = (boxes[i], boxes[j]);
                    // A pair counts only when a trigger meets a collider that has a rigidbody. A
                    // trigger on a rigidbody touching a static collider gives no event here, but
                    // in Unity it does. Pairs without a trigger are skipped, so OnCollisionEnter,
                    // Stay and Exit are never sent here.
                    if (!(a.c.isTrigger && b.rb != null || b.c.isTrigger && a.rb != null) || a.rb != null && a.rb == b.rb || GetIgnoreCollision(a.c, b.c)) continue;
                    if (Box.Overlap(a.box, b.box)) now.Add(Pair(a.c, b.c));
                }
            var before = touching;
            touching = now;
            // Only Enter and Exit are sent. OnTriggerStay never reaches scripts here, while Unity
            // sends it every physics step for each overlapping pair.
            foreach (var p in now) if (!before.Contains(p)) Notify(p, "OnTriggerEnter");
            foreach (var p in before) if (!now.Contains(p)) Notify(p, "OnTriggerExit");
        }

        static int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }
        static void Notify((Collider a, Collider b) p, string message) { Send(p.a, p.b, message); Send(p.b, p.a, message); }
        static void Send(Collider self, Collider other, string message)
        {
            var body = self.attachedRigidbody;
            foreach (var c in self.gameObject.components.ToArray()) if (!c.destroyed) Host.Send(c, message, other);
            if (body != null && body.gameObject != self.gameObject) foreach (var c in body.gameObject.components.ToArray()) if (!c.destroyed) Host.Send(c, message, other);
        }
    }

    public struct RaycastHit2D { }

    public static class Physics2D
    {
        /// <summary>
        /// This stub never hits: it always returns an empty RaycastHit2D with no collider or point,
        /// while Unity tests the 2D colliders in the scene.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
    }
}
