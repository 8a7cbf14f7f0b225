// Stand-in for Unity's Physics2D and its simulation step, plain: each fixed step point effector forces and drag,
// body integration, then overlap checks that send OnTriggerEnter2D (a trigger involved) or
// OnCollisionEnter2D once per new contact to both sides. No collision response.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        // Collider pairs (instance ids, lower first) touching at the last step; cleared on reset.
        static readonly HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        sealed class Part { public Collider2D c; public Rigidbody2D rb; public bool dynamic; public Bounds b; }

        internal static void Step(float dt)
        {
            Rigidbody2D.All.RemoveAll(b => b.destroyed);
            Collider2D.All.RemoveAll(c => c.destroyed);
            PointEffector2D.All.RemoveAll(e => e.destroyed);

            var parts = new List<Part>();
            foreach (var c in Collider2D.All.ToArray())
            {
                if (!c.Active) continue;
                var rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                parts.Add(new Part { c = c, rb = rb, dynamic = rb != null && rb.Moving && rb.bodyType == RigidbodyType2D.Dynamic, b = c.bounds });
            }
            foreach (var e in PointEffector2D.All.ToArray())
                if (e.isActiveAndEnabled && e.forceMagnitude != 0f) Effect(e, parts, dt);

            foreach (var body in Rigidbody2D.All.ToArray()) if (body.Moving) body.Integrate(dt);
            foreach (var p in parts) p.b = p.c.bounds;

            var now = new HashSet<(int, int)>();
            var fresh = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < parts.Count; i++)
                for (int j = i + 1; j < parts.Count; j++)
                {
                    Part a = parts[i], b = parts[j];
                    // Unity: a contact needs a Dynamic body, and a body's own colliders never touch.
                    if (!(a.dynamic || b.dynamic) || ReferenceEquals(a.rb, b.rb) || !Overlaps(a, b)) continue;
                    int ia = a.c.GetInstanceID(), ib = b.c.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    if (now.Add(key) && !contacts.Contains(key)) fresh.Add((a.c, b.c));
                }
            contacts.Clear();
            contacts.UnionWith(now);

            foreach (var (a, b) in fresh)
            {
                if (a.isTrigger || b.isTrigger) { Deliver(a, "OnTriggerEnter2D", b); Deliver(b, "OnTriggerEnter2D", a); }
                else { Deliver(a, "OnCollisionEnter2D", new Collision2D(a, b)); Deliver(b, "OnCollisionEnter2D", new Collision2D(b, a)); }
            }
        }

        internal static void Reset()
        {
            contacts.Clear();
            Rigidbody2D.All.Clear(); Collider2D.All.Clear(); PointEffector2D.All.Clear();
            gravity = new Vector2(0f, -9.81f);
        }

        static void Effect(PointEffector2D e, List<Part> parts, float dt)
        {
            foreach (var src in parts)
            {
                if (src.c.gameObject != e.gameObject || !src.c.usedByEffector) continue;
                var pushed = new HashSet<Rigidbody2D>();
                foreach (var p in parts)
                    if (p.dynamic && !ReferenceEquals(p.rb, src.rb) && Overlaps(src, p) && pushed.Add(p.rb))
                    {
                        p.rb.force += (p.rb.position - (Vector2)src.b.center).normalized * e.forceMagnitude;
                        p.rb.velocity *= 1f / (1f + dt * e.drag); // Box2D's damping
                    }
            }
        }

        /// <summary>
        /// Boxes are tested as the axis-aligned bounds from WorldBounds, so a rotated box covers
        /// more space than in Unity, which tests the rotated shape itself.
        /// </summary>
        static bool Overlaps(Part a, Part b)
        {
            Bounds x = a.b, y = b.b;
            if (Mathf.Abs(x.center.x - y.center.x) >= x.extents.x + y.extents.x || Mathf.Abs(x.center.y - y.center.y) >= x.extents.y + y.extents.y) return false;
            bool ca = a.c is CircleCollider2D, cb = b.c is CircleCollider2D;
            if (ca && cb)
            {
                float r = x.extents.x + y.extents.x, dx = x.center.x - y.center.x, dy = x.center.y - y.center.y;
                return dx * dx + dy * dy < r * r;
            }
            return ca ? CircleBox(x, y) : !cb || CircleBox(y, x);
        }

        static bool CircleBox(Bounds circle, Bounds box)
        {
            float dx = Mathf.Max(Mathf.Abs(circle.center.x - box.center.x) - box.extents.x, 0f);
            float dy = Mathf.Max(Mathf.Abs(circle.center.y - box.center.y) - box.extents.y, 0f);
            return dx * dx + dy * dy < circle.extents.x * circle.extents.x;
        }

        // Unity sends contact messages to the collider's object and its body's object, to disabled
        // behaviours too, but not to inactive objects.
        static void Deliver(Collider2D self, string message, object arg)
        {
            var rb = self.attachedRigidbody;
            SendAll(self.gameObject, message, arg);
            if (rb != null && rb.gameObject != self.gameObject) SendAll(rb.gameObject, message, arg);
        }

        static void SendAll(GameObject go, string message, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) PlayerLoop.Send(mb, message, arg);
        }
    }

    public static partial class PlayerLoop
    {
        static partial void FixedStepPhysics(float dt) => Physics2D.Step(dt);
        static partial void ResetPhysics() => Physics2D.Reset();
    }
}
