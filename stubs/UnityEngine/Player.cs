// Stand-in for the Unity engine: the player's side of the frame loop: messages, coroutines, Invoke, delayed Destroy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Player
    {
        static readonly List<MonoBehaviour> s_Behaviours = new();
        static readonly List<Coroutine> s_Coroutines = new();
        static readonly List<(Object obj, float time)> s_Destroys = new();
        static readonly List<(MonoBehaviour target, string method, float time, float rate)> s_Invokes = new();
        internal static readonly List<ScriptableObject> s_ScriptableObjects = new();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Methods = new();
        static Event s_Key;

        [ModuleInitializer]
        internal static void Hook()
        {
            // No fixed step is hooked here, so this class never sends FixedUpdate, whereas Unity
            // calls it at a fixed timestep.
            EngineLoop.EarlyUpdate += Time.Advance;
            EngineLoop.EarlyUpdate += () => s_Key = Input.BeginFrame();
            EngineLoop.Update += OnUpdate;
            EngineLoop.LateUpdate += OnLateUpdate;
            EngineLoop.EndOfFrame += OnEndOfFrame;
        }

        // Messages

        static MethodInfo Find(Type type, string name) => s_Methods.GetOrAdd((type, name), key => {
            for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType) {
                MethodInfo best = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == key.Item2 && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && (best == null || m.GetParameters().Length == 0)) best = m;
                }
                if (best != null) return best;
            }
            return null;
        });

        internal static bool HasMessage(Type type, string name) => Find(type, name) != null;

        internal static bool Send(object target, string name, object value = null, bool withValue = false)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            try {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value ?? DefaultOf(m.GetParameters()[0].ParameterType) };
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject != null) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            return true;
        }

        internal static object Call(object target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) {
                Debug.LogError($"Coroutine '{name}' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value ?? DefaultOf(m.GetParameters()[0].ParameterType) };
            return m.Invoke(target, args);
        }

        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        internal static void Register(MonoBehaviour mb)
        {
            Type t = mb.GetType();
            if (HasMessage(t, "Start") || HasMessage(t, "Update") || HasMessage(t, "LateUpdate") || HasMessage(t, "OnGUI")) s_Behaviours.Add(mb);
        }

        // Frames

        static MonoBehaviour[] Live()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            return s_Behaviours.ToArray();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Live()) {
                if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled) {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void OnUpdate()
        {
            RunStarts();
            foreach (MonoBehaviour mb in Live()) {
                if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, "Update");
            }
            foreach (Coroutine c in s_Coroutines.ToArray()) {
                if (!c.m_Done && !(c.m_Wait is WaitForEndOfFrame) && Ready(c)) Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
            var due = s_Invokes.Where(i => i.time <= Time.time).ToArray();
            foreach (var i in due) {
                s_Invokes.Remove(i);
                if (i.target.m_Destroyed) continue;
                if (i.rate > 0f) s_Invokes.Add((i.target, i.method, i.time + i.rate, i.rate));
                // A method name that is not found is skipped without a message, whereas Unity logs
                // that the method couldn't be called.
                Send(i.target, i.method);
            }
        }

        static void OnLateUpdate()
        {
            RunStarts();
            foreach (MonoBehaviour mb in Live()) {
                if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            }
            // A pressed key's event reaches OnGUI after LateUpdate, as the player's GUI pass does.
            if (s_Key == null) return;
            // OnGUI runs only on frames that have a key event, whereas Unity also calls it every
            // frame for its layout and repaint events.
            Event.current = s_Key;
            foreach (MonoBehaviour mb in Live()) {
                if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, "OnGUI");
            }
            Event.current = null;
        }

        static void OnEndOfFrame()
        {
            foreach (Coroutine c in s_Coroutines.ToArray()) {
                if (!c.m_Done && c.m_Wait is WaitForEndOfFrame) Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
            var due = s_Destroys.Where(d => d.time <= Time.time).ToArray();
            s_Destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) {
                if (d.obj) d.obj.DestroyNow();
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_Destroys.Add((obj, Time.time + delay));

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy) {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            (owner.m_Coroutines ??= new List<Coroutine>()).Add(c);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c) => c.m_Wait switch {
            WaitForSeconds _ => Time.time >= c.m_Until,
            CustomYieldInstruction y => !y.keepWaiting,
            Coroutine other => other.m_Done,
            AsyncOperation op => op.isDone,
            _ => Time.frameCount > c.m_Frame
        };

        static void Step(Coroutine c)
        {
            while (!c.m_Done) {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                }
                catch (Exception e) {
                    Debug.LogException(e, c.m_Owner);
                    c.Stop();
                    return;
                }
                if (c.m_Done) return;
                if (!moved) {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) {
                        c.Stop();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                c.m_Wait = y;
                c.m_Frame = Time.frameCount;
                if (y is WaitForSeconds w) {
                    c.m_Until = Time.time + w.m_Seconds;
                } else if (y is IEnumerator inner && !(y is CustomYieldInstruction)) {
                    c.m_Stack.Push(inner);
                    continue;
                }
                return;
            }
        }

        // Invoke

        internal static void Invoke(MonoBehaviour target, string method, float delay, float rate) => s_Invokes.Add((target, method, Time.time + Math.Max(0f, delay), rate));
        internal static void CancelInvoke(MonoBehaviour target, string method) => s_Invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour target, string method) => s_Invokes.Any(i => i.target == target && (method == null || i.method == method));

        // Objects

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var stack = new Stack<Transform>(Transform.s_Roots.AsEnumerable().Reverse());
            while (stack.Count > 0) {
                Transform t = stack.Pop();
                if (t.m_Destroyed) continue;
                yield return t.gameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllGameObjects().ToArray()) {
                if (!includeInactive && !go.activeInHierarchy || includeInactive && Prefab.IsAsset(go)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.Components(type)) yield return c;
            }
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray()) {
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            }
        }

        internal static void SendToAll(string message, object value = null)
        {
            foreach (GameObject go in AllGameObjects().ToArray()) {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray()) {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) Send(mb, message, value, value != null);
                }
            }
        }
    }
}
