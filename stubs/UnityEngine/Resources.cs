// Stand-in for the Unity engine's Resources (UnityEngine): assets put by the host (EngineHost.SetResource),
// else a ScriptableObject read from Resources/<path>.json beside the running program, else blank art
// (a silent one-second AudioClip named by its path); a prefab that nobody gave loads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/');
            if (EngineHost.resources.TryGetValue(path, out Object found) && type.IsInstanceOfType(found)) return found;
            Object asset = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                if (!File.Exists(file)) return null;
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileName(path);
                asset = so;
            }
            else if (type == typeof(AudioClip))
                asset = AudioClip.CreateBlank(path, 1f);
            if (asset != null) EngineHost.resources[path] = asset;
            return asset;
        }

        // Every asset the host put under the folder.
        public static Object[] LoadAll(string path)
        {
            string prefix = path.Replace('\\', '/').TrimEnd('/') + "/";
            return EngineHost.resources.Where(p => p.Key.StartsWith(prefix) || p.Key + "/" == prefix).Select(p => p.Value).ToArray();
        }

        // Objects in the scene, inactive ones included, and the host's assets.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in EngineHost.objects.ToList())
            {
                if (go is T g) result.Add(g);
                result.AddRange(go.components.OfType<T>());
            }
            result.AddRange(EngineHost.resources.Values.OfType<T>());
            return result.Distinct().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class AsyncOperation : YieldInstruction { }
}
