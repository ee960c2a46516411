// Stand-in for the Unity engine: a prefab asset read from Resources/<path>.prefab (JSON: name, components with their serialized values, children); Instantiate clones it.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    static class Prefab
    {
        static GameObject s_Assets;

        [ModuleInitializer]
        internal static void Register() => Resources.FileLoaders[typeof(GameObject)] = Load;

        static Object Load(string fullPathWithoutExtension)
        {
            string file = Resources.FindFile(fullPathWithoutExtension, ".prefab");
            if (file == null) return null;
            // Assets sit under an inactive root that outlives scene loads, so they get no messages and are not in a scene.
            if (s_Assets == null) {
                s_Assets = new GameObject("(prefab assets)");
                s_Assets.SetActive(false);
                Object.DontDestroyOnLoad(s_Assets);
            }
            return Build(JObject.Parse(File.ReadAllText(file)), Path.GetFileName(fullPathWithoutExtension), s_Assets.transform);
        }

        static GameObject Build(JObject node, string name, Transform parent)
        {
            var go = new GameObject((string)node["name"] ?? name);
            go.transform.SetParent(parent, false);
            foreach (JObject values in node["components"] ?? new JArray()) {
                Type type = SerializedData.FindType((string)values["$type"]) ?? throw new ArgumentException($"Unknown component type {values["$type"]} in prefab {name}");
                Component component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                JsonUtility.FromJsonOverwrite(values.ToString(), component);
            }
            foreach (JObject child in node["children"] ?? new JArray()) {
                Build(child, null, go.transform);
            }
            return go;
        }
    }
}
