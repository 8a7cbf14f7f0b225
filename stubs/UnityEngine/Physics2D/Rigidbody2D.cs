// Stand-in for Unity's Rigidbody2D: plain integration each fixed step (gravity, forces, impulses, velocity)
// that moves the transform; no collision response. Dynamic bodies fall and take forces, Kinematic ones
// move by their velocity only, Static ones stay put.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> All = new List<Rigidbody2D>();
        public Rigidbody2D() { All.Add(this); }

        RigidbodyType2D type;
        float bodyMass = 1f;
        [NoCopy] internal Vector2 force;
        [NoCopy] Vector2? movePosition;
        [NoCopy] float? moveRotation;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool simulated { get; set; } = true;
        /// <summary>
        /// Only stored: Unity smooths the transform between physics steps when interpolation is
        /// set, but this stub never does.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }
        // Unity: masses below 0.0001 are raised to 0.0001.
        public float mass { get => bodyMass; set => bodyMass = Mathf.Max(value, 0.0001f); }
        // Unity (Box2D): becoming Static stops the body.
        public RigidbodyType2D bodyType
        {
            get => type;
            set { type = value; if (value == RigidbodyType2D.Static) { velocity = Vector2.zero; angularVelocity = 0f; force = Vector2.zero; } }
        }
        public bool isKinematic { get => type == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }

        public Vector2 position
        {
            get => transform.position;
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }
        public float rotation
        {
            // This reads back 0 to 360 from eulerAngles, while Unity's Rigidbody2D.rotation is not
            // wrapped, so a full turn reads near 0 here but 360 in Unity.
            get => transform.eulerAngles.z;
            set { var e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (type != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += f / bodyMass; else force += f;
        }
        // Unity: the move happens at the next physics step.
        public void MovePosition(Vector2 p) => movePosition = p;
        public void MoveRotation(float angle) => moveRotation = angle;

        internal bool Moving => simulated && type != RigidbodyType2D.Static && !destroyed && go != null && go.activeInHierarchy;

        internal void Integrate(float dt)
        {
            if (type == RigidbodyType2D.Dynamic) velocity += (Physics2D.gravity * gravityScale + force / bodyMass) * dt;
            force = Vector2.zero;
            if (movePosition.HasValue) { position = movePosition.Value; movePosition = null; }
            else if (velocity.x != 0f || velocity.y != 0f) position += velocity * dt;
            if (moveRotation.HasValue) { rotation = moveRotation.Value; moveRotation = null; }
            else if (angularVelocity != 0f) rotation += angularVelocity * dt;
        }
    }
}
