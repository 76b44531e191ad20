// Stand-in for Unity's physics: a plain simulation of colliders, rigidbodies and contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class Collider : Component
    {
        static int count;
        [NonSerialized] internal readonly int id = ++count;
        // The world centre at the last step that saw it, for impulses.
        [NonSerialized] internal Vector3 lastCentre;
        [NonSerialized] internal int lastStep = -1;

        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The nearest Rigidbody on this object or above it, else null.</summary>
        internal Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();

        internal virtual Shape GetShape() => default;

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return Shape.Capsule(transform.TransformPoint(center), Vector3.zero, radius * MaxAbs(MaxAbs(s.x, s.y), s.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape GetShape()
        {
            Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            return Shape.Box(transform.TransformPoint(center), transform.rotation, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    /// <summary>Collides as a capsule along its transform's up axis.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * MaxAbs(s.x, s.z);
            float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - r);
            return Shape.Capsule(transform.TransformPoint(center), transform.up * half, r);
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        /// <summary>
        /// Stored only: there is no angular velocity here for it to damp.
        /// </summary>
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>Changes the velocity at once; Force and Acceleration count one fixed step.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force /= mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force *= Time.fixedDeltaTime;
            // Here the new velocity can be read straight away; in Unity it shows only after the
            // next physics step.
            velocity += force;
        }

        /// <summary>
        /// Sets the rotation at once, whereas Unity applies MoveRotation during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(Quaternion rot) => rotation = rot;
    }

    /// <summary>
    /// No joint is simulated: Step never reads connectedBody, so joined bodies move freely, unlike
    /// Unity.
    /// </summary>
    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;
        public bool enableProjection;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform { get; internal set; }
        public Vector3 impulse { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get; internal set; }
    }

    /// <summary>A capsule (segment a-b, radius r) or a box (centre a == b, axes x y z, half size h).</summary>
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b, x, y, z, h, min, max;
        public float r;

        public readonly Vector3 centre => (a + b) * 0.5f;
        public readonly Vector3 Axis(int i) => i == 0 ? x : i == 1 ? y : z;
        public readonly Vector3 Local(Vector3 p) => new Vector3(Vector3.Dot(p - a, x), Vector3.Dot(p - a, y), Vector3.Dot(p - a, z));

        public static Shape Capsule(Vector3 centre, Vector3 half, float r)
        {
            Vector3 a = centre - half, b = centre + half, e = Vector3.one * r;
            return new Shape { a = a, b = b, r = r, min = Vector3.Min(a, b) - e, max = Vector3.Max(a, b) + e };
        }

        public static Shape Box(Vector3 centre, Quaternion q, Vector3 h)
        {
            var s = new Shape { box = true, a = centre, b = centre, h = h, x = q * Vector3.right, y = q * Vector3.up, z = q * Vector3.forward };
            Vector3 e = new Vector3(s.Extent(Vector3.right), s.Extent(Vector3.up), s.Extent(Vector3.forward));
            s.min = centre - e;
            s.max = centre + e;
            return s;
        }

        public void Move(Vector3 d)
        {
            a += d;
            b += d;
            min += d;
            max += d;
        }

        public readonly float Extent(Vector3 l) =>
            Mathf.Abs(Vector3.Dot(x, l)) * h.x + Mathf.Abs(Vector3.Dot(y, l)) * h.y + Mathf.Abs(Vector3.Dot(z, l)) * h.z;

        public readonly bool Near(in Shape o)
        {
            for (int i = 0; i < 3; i++)
                if (min[i] > o.max[i] + Physics.skin || o.min[i] > max[i] + Physics.skin) return false;
            return true;
        }

        /// <summary>The point of the segment or the box nearest to p.</summary>
        public readonly Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 q = Local(p);
                return a + x * Mathf.Clamp(q.x, -h.x, h.x) + y * Mathf.Clamp(q.y, -h.y, h.y) + z * Mathf.Clamp(q.z, -h.z, h.z);
            }
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>Shapes this close count as touching.</summary>
        internal const float skin = 1e-3f;
        static int steps;
        static Dictionary<long, (Collider a, Collider b)> pairs = new Dictionary<long, (Collider, Collider)>();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Query(Shape.Capsule(position, Vector3.zero, radius), layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore, null);

        /// <summary>Every collider within radius of the swept segment, those at its start included.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 half = direction.normalized * (maxDistance * 0.5f);
            Query(Shape.Capsule(origin + half, half, radius), layerMask, true, hits);
            return hits.ToArray();
        }

        static bool Query(Shape shape, int layerMask, bool triggers, List<RaycastHit> hits)
        {
            foreach (var (c, body) in Live(null))
            {
                if (!c.enabled || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Shape s = c.GetShape();
                if (!shape.Near(s) || Depth(shape, s, out _) <= -skin) continue;
                if (hits == null) return true;
                hits.Add(new RaycastHit { collider = c, transform = (body ?? (Component)c).transform });
            }
            return hits != null && hits.Count > 0;
        }

        // The colliders (enabled or not) on active scene objects with their rigidbodies, and the bodies.
        static List<(Collider c, Rigidbody body)> Live(List<Rigidbody> bodies)
        {
            var found = new List<(Collider, Rigidbody)>();
            foreach (GameObject go in World.sceneObjects)
                if (!go.isAsset && go.transform.parent is null) Collect(go.transform, null, found, bodies);
            return found;
        }

        static void Collect(Transform t, Rigidbody body, List<(Collider, Rigidbody)> found, List<Rigidbody> bodies)
        {
            GameObject go = t.gameObject;
            if (go.destroyed || !go.activeSelf) return;
            foreach (Component c in go.components)
                if (c is Rigidbody rb && !rb.destroyed)
                {
                    body = rb;
                    bodies?.Add(rb);
                }
            foreach (Component c in go.components)
                if (c is Collider col && !col.destroyed) found.Add((col, body));
            foreach (Transform child in t.children) Collect(child, body, found, bodies);
        }

        /// <summary>
        /// How deep A reaches into B (negative: the gap), with the normal that pushes A out of B.
        /// </summary>
        internal static float Depth(in Shape A, in Shape B, out Vector3 n)
        {
            if (A.box && B.box) return BoxDepth(A, B, out n);
            if (A.box)
            {
                float d = Depth(B, A, out n);
                n = -n;
                return d;
            }
            // Distance to a convex core is convex along A's segment: a golden-section search finds its nearest point.
            float lo = 0f, hi = 1f;
            if ((A.b - A.a).sqrMagnitude > 1e-12f)
            {
                const float g = 0.618034f;
                Vector3 la = B.box ? B.Local(A.a) : A.a, lb = B.box ? B.Local(A.b) : A.b;
                float m1 = 1f - g, m2 = g, f1 = Gap(B, la, lb, m1), f2 = Gap(B, la, lb, m2);
                for (int i = 0; i < 20; i++)
                    if (f1 <= f2)
                    {
                        (hi, m2, f2, m1) = (m2, m1, f1, m2 - g * (m2 - lo));
                        f1 = Gap(B, la, lb, m1);
                    }
                    else
                    {
                        (lo, m1, f1, m2) = (m1, m2, f2, m1 + g * (hi - m1));
                        f2 = Gap(B, la, lb, m2);
                    }
            }
            Vector3 p = Vector3.LerpUnclamped(A.a, A.b, (lo + hi) * 0.5f), off = p - B.Closest(p);
            float dist = off.magnitude;
            if (dist > 1e-5f)
            {
                n = off / dist;
                return A.r + B.r - dist;
            }
            // The cores meet: out through the box's nearest face, or up.
            float least = 0f;
            n = Vector3.up;
            for (int i = 0; i < (B.box ? 3 : 0); i++)
            {
                float l = Vector3.Dot(p - B.a, B.Axis(i)), inside = B.h[i] - Mathf.Abs(l);
                if (i > 0 && inside >= least) continue;
                least = inside;
                n = l < 0f ? -B.Axis(i) : B.Axis(i);
            }
            return A.r + B.r + least;
        }

        // The squared distance from B's core to the point at t between a and b (in B's frame for a box).
        static float Gap(in Shape B, Vector3 a, Vector3 b, float t)
        {
            Vector3 p = Vector3.LerpUnclamped(a, b, t);
            if (!B.box) return (p - B.Closest(p)).sqrMagnitude;
            float dx = Math.Max(0f, Math.Abs(p.x) - B.h.x), dy = Math.Max(0f, Math.Abs(p.y) - B.h.y), dz = Math.Max(0f, Math.Abs(p.z) - B.h.z);
            return dx * dx + dy * dy + dz * dz;
        }

        // Separating axes: the least overlap over the 15 axes of two boxes.
        static float BoxDepth(in Shape A, in Shape B, out Vector3 n)
        {
            float least = float.PositiveInfinity;
            n = Vector3.up;
            Vector3 d = A.a - B.a;
            for (int i = 0; i < 15; i++)
            {
                Vector3 l = i < 3 ? A.Axis(i) : i < 6 ? B.Axis(i - 3) : Vector3.Cross(A.Axis((i - 6) / 3), B.Axis(i % 3));
                float len = l.magnitude;
                if (len < 1e-4f) continue;
                l /= len;
                float along = Vector3.Dot(d, l), overlap = A.Extent(l) + B.Extent(l) - Mathf.Abs(along);
                if (overlap >= least) continue;
                least = overlap;
                n = along < 0f ? -l : l;
            }
            return least;
        }

        /// <summary>One fixed step: bodies move and are pushed out of static colliders, then contacts are reported.</summary>
        internal static void Step(float dt)
        {
            steps++;
            var bodies = new List<Rigidbody>();
            var live = Live(bodies);
            // Bodies only fall, slow and get pushed out of static colliders. They are never pushed
            // apart from each other and never turn, whereas Unity resolves contacts between
            // rigidbodies and rotates them.
            foreach (Rigidbody rb in bodies)
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
                if (rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * dt;
            }

            int count = live.Count;
            var shapes = new Shape[count];
            var solid = new List<int>();
            for (int i = 0; i < count; i++)
            {
                shapes[i] = live[i].c.GetShape();
                if (live[i].c.enabled && !live[i].c.isTrigger) solid.Add(i);
            }
            List<int> statics = solid.FindAll(i => live[i].body is null);
            foreach (Rigidbody rb in bodies)
                if (!rb.isKinematic) PushOut(rb, solid.FindAll(i => ReferenceEquals(live[i].body, rb)), statics, shapes);

            var now = new Dictionary<long, (Collider, Collider)>();
            var messages = new List<(Collider c, Rigidbody body, string name, object arg)>();
            var order = new List<int>();
            for (int i = 0; i < count; i++)
            {
                shapes[i] = live[i].c.GetShape();
                if (live[i].c.enabled) order.Add(i);
            }
            order.Sort((i, j) => shapes[i].min.x.CompareTo(shapes[j].min.x));
            for (int k = 0; k < order.Count; k++)
            {
                int i = order[k];
                for (int m = k + 1; m < order.Count; m++)
                {
                    int j = order[m];
                    if (shapes[j].min.x > shapes[i].max.x + skin) break;
                    var (a, ra) = live[i];
                    var (b, rb) = live[j];
                    if ((ra is null && rb is null) || ReferenceEquals(ra, rb) || !shapes[i].Near(shapes[j]) ||
                        Depth(shapes[i], shapes[j], out _) <= -skin) continue;
                    long key = a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
                    now[key] = (a, b);
                    // A pair that was already touching sends nothing more: there is no
                    // OnCollisionStay or OnTriggerStay here, and Unity sends those each step while
                    // the pair touches.
                    if (pairs.ContainsKey(key)) continue;
                    // Two kinematic bodies, or a kinematic body and a static collider, also get
                    // OnCollisionEnter here; Unity sends collision messages only when a
                    // non-kinematic rigidbody takes part.
                    if (a.isTrigger || b.isTrigger)
                    {
                        messages.Add((a, ra, "OnTriggerEnter", b));
                        messages.Add((b, rb, "OnTriggerEnter", a));
                        continue;
                    }
                    // Impulse: the closing speed along the centres' line times the mass of the body that moved more.
                    Vector3 ca = shapes[i].centre, cb = shapes[j].centre, ma = Moved(a, ca), mb = Moved(b, cb);
                    Vector3 dir = (cb - ca).normalized;
                    if (dir == Vector3.zero) dir = (ma - mb).normalized;
                    Rigidbody mover = ma.sqrMagnitude >= mb.sqrMagnitude ? ra ?? rb : rb ?? ra;
                    // The impulse is estimated from last-step motion and one body's mass, not
                    // taken from a contact solver as Unity's is.
                    Vector3 impulse = dir * (Mathf.Abs(Vector3.Dot(ma - mb, dir)) / dt * mover.mass);
                    messages.Add((a, ra, "OnCollisionEnter", new Collision { collider = b, transform = (rb ?? (Component)b).transform, impulse = impulse }));
                    messages.Add((b, rb, "OnCollisionEnter", new Collision { collider = a, transform = (ra ?? (Component)a).transform, impulse = -impulse }));
                }
            }
            for (int i = 0; i < count; i++)
            {
                live[i].c.lastCentre = shapes[i].centre;
                live[i].c.lastStep = steps;
            }
            // Pairs that parted, or whose collider was disabled or deactivated; destroyed ones go silently.
            foreach (var pair in pairs)
            {
                var (a, b) = pair.Value;
                // Only trigger pairs get an exit message; solid pairs that part get no
                // OnCollisionExit, which Unity would send.
                if (!(a.isTrigger || b.isTrigger) || now.ContainsKey(pair.Key) || !a || !b) continue;
                messages.Add((a, a.attachedRigidbody, "OnTriggerExit", b));
                messages.Add((b, b.attachedRigidbody, "OnTriggerExit", a));
            }
            pairs = now;
            // To the collider's object, and its rigidbody's where that is another.
            foreach (var (c, body, name, arg) in messages)
            {
                Deliver(c.gameObject, name, arg);
                if (!(body is null) && body.gameObject != c.gameObject) Deliver(body.gameObject, name, arg);
            }
        }

        // Out of the static colliders that its own overlap, losing its velocity into them.
        static void PushOut(Rigidbody rb, List<int> own, List<int> statics, Shape[] shapes)
        {
            for (int pass = 0; pass < 4; pass++)
            {
                bool moved = false;
                foreach (int i in own)
                    foreach (int s in statics)
                    {
                        if (!shapes[i].Near(shapes[s])) continue;
                        float depth = Depth(shapes[i], shapes[s], out Vector3 n);
                        if (depth <= 0f) continue;
                        Vector3 push = n * depth;
                        rb.transform.position += push;
                        foreach (int k in own) shapes[k].Move(push);
                        float into = Vector3.Dot(rb.velocity, n);
                        if (into < 0f) rb.velocity -= n * into;
                        moved = true;
                    }
                if (!moved) return;
            }
        }

        static Vector3 Moved(Collider c, Vector3 centre) => c.lastStep == steps - 1 ? centre - c.lastCentre : Vector3.zero;

        static void Deliver(GameObject go, string message, object arg)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed && m.awoken) World.Send(m, message, arg);
        }

        internal static void Clear()
        {
            pairs.Clear();
            gravity = new Vector3(0, -9.81f, 0);
        }
    }
}
