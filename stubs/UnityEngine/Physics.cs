/*
 * Stand-in for Unity: colliders and bodies as plain state. Physics is not simulated: whoever plays
 * the host sends the contact messages. Physics2D.Linecast finds the nearest crossing of box and
 * polygon collider edges, in world space.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>The outline in local space, one closed path each.</summary>
        internal virtual IEnumerable<Vector2[]> Paths() { yield break; }

        public Bounds bounds
        {
            get
            {
                var points = Paths().SelectMany(p => p).Select(p => transform.TransformPoint(p)).ToList();
                if (points.Count == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(points[0], Vector3.zero);
                foreach (var p in points) b.Encapsulate(p);
                return b;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override IEnumerable<Vector2[]> Paths()
        {
            var h = size * 0.5f;
            yield return new[] {
                offset + new Vector2(-h.x, -h.y), offset + new Vector2(h.x, -h.y),
                offset + new Vector2(h.x, h.y), offset + new Vector2(-h.x, h.y) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override IEnumerable<Vector2[]> Paths()
        {
            yield return new[] {
                offset + new Vector2(-radius, -radius), offset + new Vector2(radius, radius) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get { return paths.Count; }
            set { while (paths.Count < value) paths.Add(new Vector2[0]); paths.RemoveRange(value, paths.Count - value); }
        }

        public Vector2[] GetPath(int index) { return paths[index].ToArray(); }
        public void SetPath(int index, Vector2[] points) { paths[index] = points.ToArray(); }

        internal override IEnumerable<Vector2[]> Paths() { return paths; }
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1;
        public float gravityScale = 1;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector2 velocity;
    }

    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;

        /// <summary>Not simulated: the torque is added to the angular velocity at once.</summary>
        public void AddTorque(float x, float y, float z) { angularVelocity += new Vector3(x, y, z); }
    }

    public class Collision2D
    {
        public Rigidbody2D rigidbody;
        public Rigidbody2D otherRigidbody;
        public Vector2 relativeVelocity;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public float fraction;
    }

    public static class Physics2D
    {
        /// <summary>The nearest edge crossing, among enabled box and polygon colliders on the mask's layers.</summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var best = new RaycastHit2D { fraction = float.MaxValue };
            // Circle colliders are left out, and a line is tested only against edges, so a line
            // that crosses no edge gives no hit even when it lies inside a box. Unity's Linecast
            // also hits circles and, by default, reports a start inside a collider with fraction
            // 0.
            var colliders = Object.FindObjectsOfType<Collider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c is CircleCollider2D));
            foreach (var c in colliders)
                foreach (var path in c.Paths())
                    for (int i = 0; i < path.Length; i++)
                    {
                        Vector2 a = c.transform.TransformPoint(path[i]);
                        Vector2 b = c.transform.TransformPoint(path[(i + 1) % path.Length]);
                        float t;
                        if (Crossing(start, end, a, b, out t) && t < best.fraction)
                            best = new RaycastHit2D { collider = c, fraction = t, point = start + (end - start) * t, distance = (end - start).magnitude * t };
                    }
            return best.collider != null ? best : new RaycastHit2D();
        }

        static bool Crossing(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out float t)
        {
            Vector2 r = p2 - p, s = q2 - q;
            var denom = r.x * s.y - r.y * s.x;
            t = 0;
            if (Mathf.Abs(denom) < 1e-9f) return false;
            var qp = q - p;
            t = (qp.x * s.y - qp.y * s.x) / denom;
            var u = (qp.x * r.y - qp.y * r.x) / denom;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }
    }
}
