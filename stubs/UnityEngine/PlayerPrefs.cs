// Stands in for UnityEngine.PlayerPrefs: keys kept in a JSON file, path from STANDIN_PLAYERPREFS
// (default <temp>/standin/playerprefs.json); read on first use, written by Save() (and Application.Quit).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string FilePath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("STANDIN_PLAYERPREFS");
                return string.IsNullOrEmpty(p) ? Path.Combine(Path.GetTempPath(), "standin", "playerprefs.json") : p;
            }
        }
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var kv in JObject.Parse(File.ReadAllText(FilePath)))
                        prefs[kv.Key] = kv.Value.Type == JTokenType.Integer ? kv.Value.Value<int>() : kv.Value.Type == JTokenType.Float ? kv.Value.Value<float>() : kv.Value.Value<string>();
                return prefs;
            }
        }
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();
        public static void Save()
        {
            if (prefs == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            var o = new JObject();
            foreach (var kv in prefs) o[kv.Key] = JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, o.ToString(Formatting.Indented));
        }
    }
}
