// Stand-in for the Unity engine: PlayerPrefs kept in a JSON file under Application.persistentDataPath; Save writes it.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static bool s_Dirty;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values {
            get {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(FilePath)) {
                    try {
                        s_Values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? s_Values;
                    }
                    catch (JsonException e) {
                        Debug.LogException(e);
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, object value)
        {
            lock (typeof(PlayerPrefs)) {
                Values[key] = value;
                s_Dirty = true;
            }
        }

        static object Get(string key)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out object v) ? v : null;
        }

        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is long v ? (int)v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key) is double v ? (float)v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;

        public static void Save()
        {
            lock (typeof(PlayerPrefs)) {
                if (!s_Dirty && File.Exists(FilePath)) return;
                // Nothing in this class calls Save on quit, whereas Unity also writes its
                // preferences when the application quits.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
                s_Dirty = false;
            }
        }
    }
}
