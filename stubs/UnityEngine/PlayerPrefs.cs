// Stand-in for UnityEngine.PlayerPrefs (Unity is not rebuilt here): typed keys kept in a JSON file
// that Engine.Reset names, written at the end of each frame that changed them and on Save, so a
// second run reads what the first stored. Without a file they live in memory only.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> values = new Dictionary<string, string[]>();
        static string path;
        static bool dirty;

        internal static void Open(string file)
        {
            path = file;
            dirty = false;
            values = new Dictionary<string, string[]>();
            if (file != null && File.Exists(file))
                values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
        }

        internal static void Flush()
        {
            if (!dirty || path == null) return;
            File.WriteAllText(path, JsonSerializer.Serialize(values));
            dirty = false;
        }

        public static void Save() { Flush(); }

        public static bool HasKey(string key) { return values.ContainsKey(key); }

        public static void DeleteKey(string key) { dirty |= values.Remove(key); }

        static void Set(string key, string type, string value)
        {
            values[key] = new[] { type, value };
            dirty = true;
        }

        static string Get(string key, string type)
        {
            return values.TryGetValue(key, out string[] v) && v[0] == type ? v[1] : null;
        }

        public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, "int");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key, "float");
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value) { Set(key, "string", value); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, "string") ?? defaultValue;
        }
    }
}
