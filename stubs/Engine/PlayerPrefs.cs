// Stand-in for UnityEngine.PlayerPrefs: kept in memory, saved to playerprefs.json in persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values sit in three typed dictionaries under one lock. Each Set first removes the key from
    /// all three, so a key holds one type and a Get of another type returns the default. Save
    /// writes everything as JSON only when a persistent data path is set. Load replaces the set
    /// with the file's contents, or with an empty set if the file is missing or unreadable.
    /// </summary>
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.json";

        sealed class Stored
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Stored stored = new Stored();
        static readonly object gate = new object();

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (gate)
            {
                return stored.ints.TryGetValue(key, out int value) ? value : defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (gate)
            {
                return stored.floats.TryGetValue(key, out float value) ? value : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (gate)
            {
                return stored.strings.TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                Remove(key);
                stored.ints[key] = value;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (gate)
            {
                Remove(key);
                stored.floats[key] = value;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (gate)
            {
                Remove(key);
                stored.strings[key] = value ?? "";
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return stored.ints.ContainsKey(key) || stored.floats.ContainsKey(key) || stored.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                stored = new Stored();
            }
        }

        public static void Save()
        {
            string path = FilePath();
            if (path == null)
            {
                return;
            }
            string json;
            lock (gate)
            {
                json = JsonSerializer.Serialize(stored);
            }
            File.WriteAllText(path, json);
        }

        static void Remove(string key)
        {
            stored.ints.Remove(key);
            stored.floats.Remove(key);
            stored.strings.Remove(key);
        }

        static string FilePath()
        {
            string folder = Simulation.PersistentDataPath;
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FileName);
        }

        // Called by Simulation.Reset: the prefs saved in the new persistentDataPath, or none.
        internal static void Load()
        {
            Stored loaded = new Stored();
            string path = FilePath();
            if (path != null && File.Exists(path))
            {
                try
                {
                    loaded = JsonSerializer.Deserialize<Stored>(File.ReadAllText(path)) ?? new Stored();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                }
            }
            lock (gate)
            {
                stored = loaded;
            }
        }
    }
}
