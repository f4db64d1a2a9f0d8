// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): ints and strings kept in memory and,
// once the host names a file (EngineHost.SetPlayerPrefsFile), read from it at once and written back at
// every change. The file is JSON with one object per kind, any of which may be left out, e.g.
//   { "ints": { "language": 10 }, "strings": { "name": "text" } }
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Data
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Data data = new Data();
        static string file;

        internal static void SetFile(string path)
        {
            file = path;
            if (File.Exists(path))
            {
                data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(path)) ?? new Data();
                data.ints = data.ints ?? new Dictionary<string, int>();
                data.strings = data.strings ?? new Dictionary<string, string>();
            }
        }

        internal static void ResetState()
        {
            data = new Data();
            file = null;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return data.strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static void SetInt(string key, int value) { Remove(key); data.ints[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); data.strings[key] = value; Save(); }

        public static bool HasKey(string key) { return data.ints.ContainsKey(key) || data.strings.ContainsKey(key); }

        public static void Save()
        {
            if (file != null) File.WriteAllText(file, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        static void Remove(string key)
        {
            data.ints.Remove(key);
            data.strings.Remove(key);
        }
    }
}
