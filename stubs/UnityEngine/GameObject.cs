// Stand-in for the Unity engine: GameObject keeps its components, active state, tag and layer; it draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_Transform = (Transform)Attach(transformType);
            m_Transform.SetParentRaw(null);
            foreach (Type t in components) {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string can be set and compared as a tag in this stub, while Unity raises an error
        /// when a tag that is not defined in the project is set or passed to CompareTag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// The layer takes any int here, while Unity accepts only 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) PropagateActive(!was);
        }

        internal void PropagateActive(bool now)
        {
            foreach (Component c in m_Components.ToArray()) {
                if (!now || activeInHierarchy) {
                    (c as MonoBehaviour)?.ActiveChanged(now);
                }
            }
            foreach (Transform child in m_Transform.m_Children.ToArray()) {
                if (child.gameObject.m_ActiveSelf) child.gameObject.PropagateActive(now);
            }
        }

        // Components

        Component Attach(Type type)
        {
            Component.s_Constructing = this;
            try {
                // As the engine does, a component whose class has only constructors with parameters is made without one.
                var c = (Component)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
                c.m_GameObject = this;
                m_Components.Add(c);
                return c;
            }
            catch (TargetInvocationException e) {
                throw e.InnerException ?? e;
            }
            finally {
                Component.s_Constructing = null;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Any Transform type gives null here and changes nothing, while Unity swaps a plain
            // Transform for a RectTransform when a RectTransform is added.
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                return null;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (Type t in r.m_Types) {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            Component c = Attach(componentType);
            c.m_Attached = true;
            if (c is MonoBehaviour mb) {
                Player.Register(mb);
                if (activeInHierarchy) mb.ActiveChanged(true);
            }
            return c;
        }

        internal Component AttachClone(Type type) => Attach(type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c.GetType().Name == type && !c.m_Destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => Components(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => Components(type).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Components(typeof(T)).Cast<T>()); }

        internal IEnumerable<Component> Components(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(InChildren(typeof(T), includeInactive).Cast<T>()); }

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in Components(type)) yield return c;
            foreach (Transform child in m_Transform.m_Children.ToArray()) {
                foreach (Component c in child.gameObject.InChildren(type, includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => InParent(type, includeInactive).FirstOrDefault();

        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.Components(type)) yield return c;
            }
        }

        // Messages

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
            }
        }

        bool Broadcast(string methodName, object parameter)
        {
            if (!activeInHierarchy) return false;
            bool any = Deliver(methodName, parameter);
            foreach (Transform child in m_Transform.m_Children.ToArray()) any |= child.gameObject.Broadcast(methodName, parameter);
            return any;
        }

        bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in m_Components.ToArray()) {
                if (c is MonoBehaviour mb && !mb.m_Destroyed) any |= Player.Send(mb, methodName, value, true);
            }
            return any;
        }

        // Lifetime

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) {
                m_ActiveSelf = false;
                PropagateActive(false);
            }
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in m_Components.ToArray()) {
                if (!(c is Transform)) c.DestroyNow();
            }
            m_Transform.SetParentRaw(null);
            Transform.s_Roots.Remove(m_Transform);
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(m_Name, m_Transform.GetType()) { m_ActiveSelf = m_ActiveSelf, tag = tag, layer = layer, hideFlags = hideFlags };
            Transform t = clone.m_Transform;
            map[this] = clone;
            map[m_Transform] = t;
            t.SetLocalPose(m_Transform);
            foreach (Component c in m_Components) {
                if (!(c is Transform) && !c.m_Destroyed) {
                    Component copy = clone.Attach(c.GetType());
                    copy.m_Attached = true;
                    map[c] = copy;
                    if (copy is MonoBehaviour mb) Player.Register(mb);
                }
            }
            foreach (Transform child in m_Transform.m_Children) {
                GameObject childClone = child.gameObject.CloneTree(map);
                childClone.m_Transform.SetParentRaw(t);
            }
            return clone;
        }

        // Finding

        public static GameObject Find(string name)
        {
            if (name.Contains('/')) {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (Transform root in Transform.s_Roots.ToArray()) {
                    if (root.name != first) continue;
                    Transform found = slash < 0 ? root : root.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return Player.AllGameObjects().FirstOrDefault(go => go.m_Name == name && go.activeInHierarchy);
        }
    }
}
