// Stand-in for the Unity engine: Unity's rules for serialized fields, used by Instantiate and JsonUtility.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class SerializedData
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new();
        static readonly ConcurrentDictionary<string, Type> s_Types = new();

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static FieldInfo[] AllFields(Type type) => s_Fields.GetOrAdd(type, t => {
            var chain = new List<Type>();
            for (; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).ToArray();
        });

        internal static IEnumerable<FieldInfo> SerializedFields(Type type) => AllFields(type).Where(IsSerialized);

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || IsList(t)) {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsGenericType && (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour b) ((Behaviour)target).m_Enabled = b.m_Enabled;
            foreach (FieldInfo f in AllFields(source.GetType())) {
                if (IsEngineType(f.DeclaringType) ? !f.IsStatic && !f.IsInitOnly : IsSerialized(f)) {
                    f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            // The copy is built from the value's runtime type, so a subclass instance in a field
            // typed as its base keeps its own type and fields here; Unity serializes a plain
            // serializable class by the field's declared type and drops the subclass's extra
            // fields.
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal || depth > 10) return value;
            if (value is Array a) {
                if (a.Rank != 1) return a.Clone();
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (IsList(t)) {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) r.Add(CopyValue(item, map, depth + 1));
                return r;
            }
            if (IsEngineType(t) || !IsSerializableType(t)) return value;
            object copy = t.IsValueType ? value : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
            return copy;
        }

        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out Type found)) return found;
            found = Type.GetType(name);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                if (found != null && found.FullName == name) break;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                found = types.FirstOrDefault(x => x.FullName == name) ?? found ?? types.FirstOrDefault(x => x.Name == name);
            }
            if (found != null) s_Types[name] = found;
            return found;
        }
    }
}
