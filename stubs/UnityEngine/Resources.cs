// Stand-in for the Unity engine: Resources reads assets from files under Resources.RootPath; a missing file gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Loaders by asset type: the argument is the full path without extension; null when no file.
        internal static readonly Dictionary<Type, Func<string, Object>> FileLoaders = new() {
            [typeof(TextAsset)] = TextAsset.LoadFile,
            [typeof(Texture2D)] = Texture2D.LoadFile,
            [typeof(Material)] = Material.LoadFile,
            [typeof(Font)] = path => Resources.FindFile(path, ".ttf", ".otf") == null ? null : new Font(),
        };

        static readonly Dictionary<(string, Type), Object> s_Cache = new();

        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || systemTypeInstance == null) return null;
            string full = Path.Combine(RootPath, path.Replace('\\', '/').TrimStart('/'));
            lock (s_Cache) {
                if (s_Cache.TryGetValue((full, systemTypeInstance), out Object cached) && cached) return cached;
                Object asset = null;
                if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) {
                    asset = LoadScriptable(full, systemTypeInstance);
                } else if (typeof(Component).IsAssignableFrom(systemTypeInstance)) {
                    // A component asked of a prefab is the prefab root's component, as in Unity.
                    return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(systemTypeInstance);
                } else {
                    foreach (var loader in FileLoaders.ToArray()) {
                        if (systemTypeInstance.IsAssignableFrom(loader.Key) && (asset = loader.Value(full)) != null) break;
                    }
                }
                if (asset == null) return null;
                asset.m_Name = Path.GetFileName(full);
                s_Cache[(full, systemTypeInstance)] = asset;
                return asset;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(RootPath, path ?? "");
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension).Distinct()
                .Select(n => Load(Path.Combine(path ?? "", n), systemTypeInstance)).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// The operation is finished before it is returned and no asset is unloaded, so everything
        /// loaded stays in the cache; in Unity the unload runs over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            Object[] assets;
            lock (s_Cache) assets = s_Cache.Values.Where(o => o && type.IsInstanceOfType(o)).ToArray();
            return Player.FindAll(type, true).Concat(assets).Distinct().ToArray();
        }

        // The file for a path without extension: exact name first, then a case-insensitive match.
        internal static string FindFile(string fullPathWithoutExtension, params string[] extensions)
        {
            foreach (string ext in extensions) {
                if (File.Exists(fullPathWithoutExtension + ext)) return fullPathWithoutExtension + ext;
            }
            string dir = Path.GetDirectoryName(fullPathWithoutExtension), name = Path.GetFileName(fullPathWithoutExtension);
            if (!Directory.Exists(dir)) return null;
            return Directory.EnumerateFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                && extensions.Any(e => string.Equals(Path.GetExtension(f), e, StringComparison.OrdinalIgnoreCase)));
        }

        static Object LoadScriptable(string full, Type type)
        {
            string file = FindFile(full, ".json");
            if (file == null) return null;
            string json = File.ReadAllText(file);
            Type concrete = type;
            if (JObject.Parse(json).TryGetValue("$type", out JToken named) && SerializedData.FindType((string)named) is Type t && type.IsAssignableFrom(t)) {
                concrete = t;
            }
            ScriptableObject so = ScriptableObject.Construct(concrete);
            if (so == null) return null;
            so.m_Name = Path.GetFileName(full);
            JsonUtility.FromJsonOverwrite(json, so);
            so.Created();
            return so;
        }
    }
}
