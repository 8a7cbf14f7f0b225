// Stand-in for Unity's asset types and Resources (engine): data holders only, nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from PNG or JPEG bytes; false (size unchanged) for bytes that are not such an image.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // Only the header is read: no pixels are decoded and the bytes are not kept, so data
            // past a valid header is never checked, unlike Unity, which decodes the whole image.
            if (!ImageSize(data, out int w, out int h) || w <= 0 || h <= 0) return false;
            width = w; height = h;
            return true;
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        static int BE(byte[] d, int i, int n) { int v = 0; for (int k = 0; k < n; k++) v = (v << 8) | d[i + k]; return v; }
        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && BE(d, 0, 4) == unchecked((int)0x89504E47) && BE(d, 4, 4) == 0x0D0A1A0A && BE(d, 12, 4) == 0x49484452)
            {
                w = BE(d, 16, 4); h = BE(d, 20, 4);
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = BE(d, i + 5, 2); w = BE(d, i + 7, 2);
                    return true;
                }
                i += 2 + BE(d, i + 2, 2);
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        /// <summary>Pivot in pixels from the rect's bottom-left corner (Unity's meaning).</summary>
        public Vector2 pivot { get; internal set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };

        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }

        internal static readonly Material SpritesDefault = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };

        public Color color { get => props.TryGetValue("_Color", out var c) ? (Color)c : Color.white; set => SetColor("_Color", value); }
        /// <summary>
        /// True only for a property set on this material or copied from its source; in Unity the
        /// answer comes from the shader's own properties.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public class Font : Object
    {
        Material mat;
        public Material material { get => mat ??= new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" }; set => mat = value; }
    }

    public class AudioClip : Object
    {
        /// <summary>Length in seconds (0 for a blank placeholder clip).</summary>
        public float length { get; internal set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = frequency > 0 ? lengthSamples / (float)frequency : 0f };
    }

    public class RuntimeAnimatorController : Object { }

    // Nothing is packed into the build here: every asset asked for is a blank placeholder of its type,
    // named after the path (the same object for the same type and path); scene objects are never made.
    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> placeholders = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object => (T)Placeholder(typeof(T), path);
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)Placeholder(typeof(T), path);

        static Object Placeholder(Type type, string path)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            if (placeholders.TryGetValue((type, path), out var o) && o) return o;
            o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return placeholders[(type, path)] = o;
        }
    }
}
