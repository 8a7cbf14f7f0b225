// Stand-in for Unity's renderers and lights (engine): data holders only, nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        Material shared;
        [NoCopy] bool instanced;

        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
        // Unity: reading material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get
            {
                if (!instanced && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; instanced = true; }
                return shared;
            }
            set => sharedMaterial = value;
        }
        /// <summary>
        /// Only one material slot is kept: the setter keeps the first element, or null for an empty
        /// array, and the getter returns at most one material; Unity's renderers keep one slot per
        /// material.
        /// </summary>
        public Material[] materials { get => material == null ? new Material[0] : new[] { material }; set => sharedMaterial = value.Length > 0 ? value[0] : null; }

        /// <summary>World-space box: a unit box under the transform unless the renderer knows its size.</summary>
        public virtual Bounds bounds => WorldBox(new Vector3(0f, 0f, 0f), new Vector3(0.5f, 0.5f, 0.5f));

        protected Bounds WorldBox(Vector3 c, Vector3 e)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1f;
            for (int i = 0; i < 8; i++)
            {
                var p = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                min = new Vector3(System.MathF.Min(min.x, p.x), System.MathF.Min(min.y, p.y), System.MathF.Min(min.z, p.z));
                max = new Vector3(System.MathF.Max(max.x, p.x), System.MathF.Max(max.y, p.y), System.MathF.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteRenderer() { sharedMaterial = Material.SpritesDefault; }

        /// <summary>The sprite's box under the transform (position, rotation, lossy scale); empty without a sprite.</summary>
        public override Bounds bounds => sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBox(sprite.bounds.center, sprite.bounds.extents);
    }

    /// <summary>
    /// Bounds here are Renderer's unit box under the transform; Unity's MeshRenderer takes its
    /// bounds from the mesh of the object's MeshFilter.
    /// </summary>
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;

        public int positionCount
        {
            get => positions.Length;
            set { var p = new Vector3[System.Math.Max(0, value)]; System.Array.Copy(positions, p, System.Math.Min(p.Length, positions.Length)); positions = p; }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            positions[index] = position;
        }
        public Vector3 GetPosition(int index) => index >= 0 && index < positions.Length ? positions[index] : Vector3.zero;
        public void SetPositions(Vector3[] values) => System.Array.Copy(values, positions, System.Math.Min(values.Length, positions.Length));
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }
}
