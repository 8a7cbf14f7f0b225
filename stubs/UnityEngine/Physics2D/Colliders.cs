// Stand-in for Unity's 2D colliders, PointEffector2D, Collision2D and the 3D BoxCollider (a data holder):
// world-space shapes (a box as its axis-aligned bounds, a circle) for the plain overlap checks of Physics2D.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> All = new List<Collider2D>();
        internal Collider2D() { All.Add(this); }

        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        public Vector2 offset { get; set; }
        // Unity: the body on this object or the nearest parent.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) { var rb = t.gameObject.GetComponent<Rigidbody2D>(); if (rb != null) return rb; }
                return null;
            }
        }
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => new Bounds(transform.TransformPoint(offset), Vector3.zero);
        internal bool Active => enabled && !destroyed && go != null && go.activeInHierarchy;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        internal override Bounds WorldBounds()
        {
            var t = transform; var s = t.lossyScale;
            Vector3 ax = t.rotation * new Vector3(size.x * s.x * 0.5f, 0f, 0f), ay = t.rotation * new Vector3(0f, size.y * s.y * 0.5f, 0f);
            return new Bounds(t.TransformPoint(offset), new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y), 0f) * 2f);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        // Unity: the radius scales with the larger of the x and y scales.
        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            return new Bounds(transform.TransformPoint(offset), new Vector3(r * 2f, r * 2f, 0f));
        }
    }

    // Pushes Dynamic bodies whose colliders overlap this object's usedByEffector colliders, away from it
    // (forceMagnitude > 0) or towards it (< 0), with a constant force, and slows them by its linear drag.
    public sealed class PointEffector2D : Behaviour
    {
        internal static readonly List<PointEffector2D> All = new List<PointEffector2D>();
        public PointEffector2D() { All.Add(this); }
        public float forceMagnitude { get; set; }
        public float drag { get; set; }
    }

    public sealed class BoxCollider : Component
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    // What a behaviour receives in OnCollisionEnter2D: collider is the other (incoming) one, otherCollider its own.
    public class Collision2D
    {
        internal Collision2D(Collider2D own, Collider2D incoming)
        {
            otherCollider = own; collider = incoming; rigidbody = incoming.attachedRigidbody;
            var mine = own.attachedRigidbody;
            relativeVelocity = (rigidbody != null ? rigidbody.velocity : Vector2.zero) - (mine != null ? mine.velocity : Vector2.zero);
        }
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody { get; }
        public Vector2 relativeVelocity { get; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }
}
