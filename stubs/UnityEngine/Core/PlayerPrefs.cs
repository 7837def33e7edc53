// Stand-in for UnityEngine.PlayerPrefs: a JSON file under Application.persistentDataPath, read on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };
        static Store s_Store;
        static string s_LoadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Prefs
        {
            get
            {
                if (s_Store == null || s_LoadedFrom != FilePath)
                {
                    s_LoadedFrom = FilePath;
                    s_Store = File.Exists(s_LoadedFrom)
                        ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_LoadedFrom), options) : new Store();
                }
                return s_Store;
            }
        }

        internal static void Forget()
        {
            s_Store = null;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Prefs.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            float value;
            return Prefs.Floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Prefs.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Prefs.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            Prefs.Floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Prefs.Strings[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Prefs.Ints.Remove(key);
            Prefs.Floats.Remove(key);
            Prefs.Strings.Remove(key);
        }

        public static void DeleteAll()
        {
            s_Store = new Store();
            s_LoadedFrom = FilePath;
        }

        /// <summary>
        /// The file is written only when Save is called (EngineHost.ApplicationPause calls it when
        /// pausing), unlike Unity, which also writes PlayerPrefs to disk automatically when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            if (s_Store == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom));
            File.WriteAllText(s_LoadedFrom, JsonSerializer.Serialize(s_Store, options));
        }
    }
}
