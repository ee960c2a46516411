// Stand-in for the Unity engine: ScriptableObject, a data object created in code or loaded from JSON by Resources.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className)
        {
            Type type = SerializedData.FindType(className);
            // Unity logs an error for a class name it cannot find. This stub returns null without
            // logging.
            return type == null ? null : CreateInstance(type);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Construct(type);
            so?.Created();
            return so;
        }

        internal static ScriptableObject Construct(Type type)
        {
            if (type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) {
                Debug.LogError($"Instance of {type.Name} couldn't be created because it is abstract or not a ScriptableObject.");
                return null;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        internal void Created()
        {
            lock (Player.s_ScriptableObjects) Player.s_ScriptableObjects.Add(this);
            Player.Send(this, "Awake");
            Player.Send(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Player.Send(this, "OnDisable");
            Player.Send(this, "OnDestroy");
            lock (Player.s_ScriptableObjects) Player.s_ScriptableObjects.Remove(this);
            m_Destroyed = true;
        }
    }
}
