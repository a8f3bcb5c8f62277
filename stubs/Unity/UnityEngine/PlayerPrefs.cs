// Stand-in for UnityEngine.PlayerPrefs: key/value pairs kept in PlayerPrefs.json under
// Application.persistentDataPath, written on each change (reread when that folder changes).
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static JObject values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static JObject Values
        {
            get
            {
                var path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new JObject();
                    loadedFrom = path;
                    try { if (File.Exists(path)) values = JObject.Parse(File.ReadAllText(path)); }
                    catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue) => Values[key] is JValue v && v.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)v : defaultValue;
        /// <summary>
        /// Each change is written to the file at once, unlike Unity, which keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.RemoveAll(); Save(); }

        public static void Save()
        {
            var path = FilePath;
            File.WriteAllText(path + ".tmp", Values.ToString());
            File.Move(path + ".tmp", path, true);
        }
    }
}
