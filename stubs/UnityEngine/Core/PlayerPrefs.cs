// Stand-in for Unity's PlayerPrefs: int/float/string values kept in one JSON file whose path is the
// environment variable PLAYERPREFS_FILE (memory only when it is unset). Changes are written at the end
// of a frame (at most once a second), on Save() and when the player loop is reset (as quitting saves them).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static bool dirty;

        static Dictionary<string, object> Values
        {
            get { if (values == null) Reload(); return values; }
        }

        internal static bool Loaded => values != null;
        static string loadedPath;

        /// <summary>Stand-in only: reads the file again (the player loop's Reset calls it).</summary>
        public static void Reload()
        {
            values = new Dictionary<string, object>();
            dirty = false;
            var path = loadedPath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            // Strings come back as written (no date parsing).
            foreach (var p in JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }).Properties())
                values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value
                    : p.Value.Type == JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
        }

        static readonly System.Diagnostics.Stopwatch sinceSave = System.Diagnostics.Stopwatch.StartNew();
        // At the end of a frame: written at most once a second while values keep changing (Save writes at once).
        internal static void Flush(bool now = false) { if (dirty && (now || sinceSave.ElapsedMilliseconds >= 1000)) Save(); }

        public static void Save()
        {
            dirty = false;
            sinceSave.Restart();
            var path = loadedPath;
            if (string.IsNullOrEmpty(path)) return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        static void Set(string key, object value)
        {
            if (Values.TryGetValue(key, out var old) && Equals(old, value)) return;
            Values[key] = value; dirty = true;
        }
        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) dirty = true; }
        public static void DeleteAll() { Values.Clear(); dirty = true; }
    }
}
