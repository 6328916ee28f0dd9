// Stand-in for Unity: PlayerPrefs, kept as JSON in "PlayerPrefs.json" under Application.persistentDataPath.
// Read on first use; written by Save (and when the application quits), as Unity does.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed partial class PlayerPrefs
    {
        static Dictionary<string, JsonElement> sPrefs;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (sPrefs == null)
                {
                    try { sPrefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; }
                    catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: can't read " + FilePath + ": " + e.Message); }
                    if (sPrefs == null) sPrefs = new Dictionary<string, JsonElement>();
                }
                return sPrefs;
            }
        }

        static void Set(string key, object value) { Prefs[key] = JsonSerializer.SerializeToElement(value); }

        public static void SetInt(string key, int value) { Set(key, new Dictionary<string, int> { { "int", value } }); }
        public static void SetFloat(string key, float value) { Set(key, new Dictionary<string, float> { { "float", value } }); }
        public static void SetString(string key, string value) { Set(key, new Dictionary<string, string> { { "string", value } }); }

        static bool TryGet(string key, string kind, out JsonElement v)
        {
            v = default;
            return Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Object && e.TryGetProperty(kind, out v);
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return TryGet(key, "int", out JsonElement v) ? v.GetInt32() : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return TryGet(key, "float", out JsonElement v) ? v.GetSingle() : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return TryGet(key, "string", out JsonElement v) ? v.GetString() : defaultValue; }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void DeleteAll() { Prefs.Clear(); }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
            }
            catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: can't write " + FilePath + ": " + e.Message); }
        }

        internal static bool loaded { get { return sPrefs != null; } }
        internal static void ClearCache() { sPrefs = null; }
    }
}
