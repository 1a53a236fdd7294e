// Stand-in for Unity: PlayerPrefs, kept in prefs.json under persistentDataPath (read on first use, written by Save).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> cache;

        static string FilePath
        {
            get
            {
                var dir = Application.persistentDataPath;
                return string.IsNullOrWhiteSpace(dir) ? null : Path.Combine(dir, "prefs.json");
            }
        }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (cache != null) return cache;
                cache = new Dictionary<string, object>();
                var path = FilePath;
                if (path == null || !File.Exists(path)) return cache;
                try
                {
                    foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                    {
                        if (p.Value.Type == JTokenType.Integer) cache[p.Name] = (int)(long)p.Value;
                        else if (p.Value.Type == JTokenType.String) cache[p.Name] = (string)p.Value;
                    }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message); }
                return cache;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static void DeleteKey(string key) => Prefs.Remove(key);

        public static void Save()
        {
            var path = FilePath;
            // With a blank persistentDataPath, nothing is read or written here, so values last
            // only until the process ends. Unity instead keeps prefs in its own platform store,
            // whatever persistentDataPath holds.
            if (path == null) return;
            var json = new JObject();
            foreach (var kv in Prefs) json[kv.Key] = JToken.FromObject(kv.Value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json.ToString(Formatting.Indented));
        }

        internal static void DropCache() => cache = null;
    }
}
