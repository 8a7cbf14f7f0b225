// Stand-in for Unity's Camera (orthographic screen/world maths from the transform and the Screen size; no
// rendering) and Gizmos (no-ops: there is no scene view).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? fixedAspect;

        // Unity: the first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        // Normalized viewport rect; Unity clips it to the screen (0..1).
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect
        {
            get
            {
                var r = rect;
                float x0 = Mathf.Clamp(r.x, 0f, 1f), y0 = Mathf.Clamp(r.y, 0f, 1f), x1 = Mathf.Clamp(r.x + r.width, 0f, 1f), y1 = Mathf.Clamp(r.y + r.height, 0f, 1f);
                return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect
        {
            get => fixedAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => fixedAspect = value;
        }

        // z is the distance in front of the camera (along its forward axis).
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var r = pixelRect;
            float vx = r.width > 0f ? (p.x - r.x) / r.width : 0f, vy = r.height > 0f ? (p.y - r.y) / r.height : 0f;
            var local = new Vector3((vx * 2f - 1f) * orthographicSize * aspect, (vy * 2f - 1f) * orthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var r = pixelRect;
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float vx = (local.x / (orthographicSize * aspect) + 1f) * 0.5f, vy = (local.y / orthographicSize + 1f) * 0.5f;
            return new Vector3(r.x + vx * r.width, r.y + vy * r.height, local.z);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
