// Stand-in for the Unity engine: a prefab asset read from Resources/<path>.prefab (JSON: name, tag, layer (number or name), components with their serialized values
// or, for an engine component, its properties, children); Instantiate clones it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    static class Prefab
    {
        static GameObject s_Assets;

        // An asset is no scene object: the search for a scene's objects passes it by.
        internal static bool IsAsset(GameObject go) => s_Assets != null && go.transform.root == s_Assets.transform;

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
            var references = new List<(Component, JObject)>();
            GameObject root = Build(JObject.Parse(File.ReadAllText(file)), Path.GetFileName(fullPathWithoutExtension), s_Assets.transform, references);
            // A serialized value "./a/b" refers to the object at that path within the prefab ("./" is the root), or to its component of the field's type;
            // so does each item of a list or array of such values.
            object Find(JToken path, Type type, string name)
            {
                Transform target = ((string)path).Length == 2 ? root.transform : root.transform.Find(((string)path).Substring(2));
                if (target == null) throw new ArgumentException($"Prefab {root.name}: no {name} or no {path}");
                return type == typeof(GameObject) ? target.gameObject : target.GetComponent(type);
            }
            static bool IsPath(JToken token) => token.Type == JTokenType.String && ((string)token).StartsWith("./");
            foreach (var (component, values) in references) {
                foreach (JProperty value in values.Properties()) {
                    bool isList = value.Value is JArray items && items.Count > 0 && items.All(IsPath);
                    if (!IsPath(value.Value) && !isList) continue;
                    FieldInfo field = SerializedData.SerializedFields(component.GetType()).FirstOrDefault(f => f.Name == value.Name);
                    if (field == null) throw new ArgumentException($"Prefab {root.name}: no {value.Name} or no {value.Value}");
                    if (!isList) {
                        field.SetValue(component, Find(value.Value, field.FieldType, value.Name));
                        continue;
                    }
                    var list = (System.Collections.IList)field.GetValue(component);
                    Type item = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                    for (int i = 0; i < list.Count; i++) list[i] = Find(value.Value[i], item, value.Name);
                }
            }
            return root;
        }

        static GameObject Build(JObject node, string name, Transform parent, List<(Component, JObject)> references)
        {
            var go = new GameObject((string)node["name"] ?? name) { tag = (string)node["tag"] ?? "Untagged", layer = node["layer"]?.Type == JTokenType.String ? LayerMask.NameToLayer((string)node["layer"]) : (int?)node["layer"] ?? 0 };
            go.transform.SetParent(parent, false);
            foreach (JObject values in node["components"] ?? new JArray()) {
                Type type = SerializedData.FindType((string)values["$type"]) ?? throw new ArgumentException($"Unknown component type {values["$type"]} in prefab {name}");
                Component component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                if (type != typeof(Transform)) JsonUtility.FromJsonOverwrite(values.ToString(), component);
                // An engine component's values name its properties (its serialized fields are the engine's own).
                foreach (JProperty value in values.Properties()) {
                    PropertyInfo property = type.Assembly == typeof(Object).Assembly ? type.GetProperty(value.Name) : null;
                    // An asset (a material) is named by its Resources path.
                    if (property != null && property.CanWrite) property.SetValue(component, typeof(Object).IsAssignableFrom(property.PropertyType) && value.Value.Type == JTokenType.String
                        ? Resources.Load((string)value.Value, property.PropertyType) : value.Value.ToObject(property.PropertyType));
                }
                references.Add((component, values));
            }
            foreach (JObject child in node["children"] ?? new JArray()) {
                Build(child, null, go.transform, references);
            }
            return go;
        }
    }
}
