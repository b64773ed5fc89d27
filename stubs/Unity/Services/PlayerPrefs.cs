// Stand-in for UnityEngine's PlayerPrefs: string and int preferences kept in prefs.json under
// Application.persistentDataPath, read on first use (again when that folder changes) and written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string loadedFrom;

        static Dictionary<string, object> Prefs()
        {
            // Unity keeps preferences in a platform store such as the Windows registry, not in
            // this file.
            string file = Path.Combine(Application.persistentDataPath, "prefs.json");
            if (file == loadedFrom) return values;
            values.Clear();
            loadedFrom = file;
            if (File.Exists(file))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                foreach (var p in doc.RootElement.EnumerateObject())
                    values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : p.Value.GetString();
            }
            return values;
        }

        static void Write()
        {
            using var stream = File.Create(loadedFrom);
            using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            w.WriteStartObject();
            foreach (var kv in values)
                if (kv.Value is int i) w.WriteNumber(kv.Key, i); else w.WriteString(kv.Key, (string)kv.Value);
            w.WriteEndObject();
        }

        /// <summary>
        /// Unity holds changes in memory until Save or application quit; here each Set, DeleteKey
        /// and DeleteAll rewrites the file at once.
        /// </summary>
        static void Set(string key, object value) { lock (gate) { Prefs()[key] = value; Write(); } }
        static T Get<T>(string key, T defaultValue) { lock (gate) return Prefs().TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (gate) return Prefs().ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { if (Prefs().Remove(key)) Write(); } }
        public static void DeleteAll() { lock (gate) { Prefs().Clear(); Write(); } }
        public static void Save() { lock (gate) { Prefs(); Write(); } }
    }
}
