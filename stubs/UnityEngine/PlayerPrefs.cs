// Stand-in for UnityEngine.PlayerPrefs (Unity is not on this machine): kept in memory, saved to a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string filePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, string> store
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(filePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        /// <summary>
        /// Reload has no counterpart in Unity's PlayerPrefs. It drops the values held in memory, so
        /// the next access reads the saved file again and loses any changes made since the last
        /// Save.
        /// </summary>
        public static void Reload()
        {
            values = null;
        }

        public static void SetInt(string key, int value) { store[key] = "i:" + value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { store[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { store[key] = "s:" + value; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key) { return GetString(key, ""); }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int result;
            return store.TryGetValue(key, out v) && v.StartsWith("i:") && int.TryParse(v.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v;
            float result;
            return store.TryGetValue(key, out v) && v.StartsWith("f:") && float.TryParse(v.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return store.TryGetValue(key, out v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return store.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            store.Remove(key);
        }

        public static void DeleteAll()
        {
            store.Clear();
        }

        /// <summary>
        /// Values reach the file only when Save is called. Unity also writes PlayerPrefs when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(filePath, JsonSerializer.Serialize(store));
        }
    }
}
