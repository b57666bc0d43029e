// Stand-in for Unity: PlayerPrefs kept in one JSON file (PlayerPrefs.json) under Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json.Linq;
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static JObject prefs;
        static string file;

        static JObject Prefs()
        {
            if (prefs != null) return prefs;
            file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            prefs = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            return prefs;
        }
        internal static void Reload() { prefs = null; }

        public static int GetInt(string key, int defaultValue = 0) => Prefs()[key] is JValue v && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs()[key] is JValue v && v.Type == JTokenType.String ? (string)v : defaultValue;
        /// <summary>
        /// Each setter, and DeleteKey, rewrites the whole file at once, unlike Unity, which keeps
        /// changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Prefs()[key] = new JValue((long)value); Save(); }
        public static void SetString(string key, string value) { Prefs()[key] = new JValue(value ?? ""); Save(); }
        public static void DeleteKey(string key) { Prefs().Remove(key); Save(); }
        public static void Save()
        {
            var json = Prefs().ToString();
            File.WriteAllText(file, json);
        }
    }
}
