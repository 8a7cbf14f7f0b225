// Stand-in for Unity's Bounds (engine): axis-aligned box with the members the game uses.
namespace UnityEngine
{
    [System.Serializable]
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2f;
    }
}
