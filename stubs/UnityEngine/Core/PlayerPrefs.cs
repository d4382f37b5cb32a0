// Stand-in for UnityEngine.PlayerPrefs: kept in prefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public partial class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

    public static partial class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_File;

        static Dictionary<string, object> Values
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "prefs.json");
                if (s_Values == null || s_File != f)
                {
                    s_File = f; s_Values = new Dictionary<string, object>();
                    try
                    {
                        if (File.Exists(f))
                            foreach (var p in JObject.Parse(File.ReadAllText(f)).Properties())
                                s_Values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.ToString();
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + f + ": " + e.Message); }
                }
                return s_Values;
            }
        }
        static void Write()
        {
            try
            {
                var o = new JObject();
                foreach (var kv in s_Values) o[kv.Key] = JToken.FromObject(kv.Value);
                File.WriteAllText(s_File, o.ToString(Formatting.Indented));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + s_File + ": " + e.Message); }
        }
        /// <summary>
        /// Every set rewrites prefs.json at once, whereas Unity keeps changes in memory until Save
        /// is called or the application quits.
        /// </summary>
        static void Set(string key, object v) { lock (s_Lock) { Values[key] = v; Write(); } }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Write(); } }
        public static void Save() { lock (s_Lock) { var _ = Values; Write(); } }
    }
}
