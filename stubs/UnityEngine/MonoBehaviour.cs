// Stand-in for the Unity engine: MonoBehaviour receives Unity's messages from the frame loop and runs coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Live, m_Started;
        internal List<Coroutine> m_Coroutines;

        public static void print(object message) => Debug.Log(message);

        internal void ActiveChanged(bool now)
        {
            if (!now) {
                if (m_Live) {
                    m_Live = false;
                    Player.Send(this, "OnDisable");
                }
                StopAllCoroutines();
                return;
            }
            if (!m_Awoken) {
                m_Awoken = true;
                Player.Send(this, "Awake");
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (m_Enabled && !m_Live) {
                m_Live = true;
                Player.Send(this, "OnEnable");
            }
        }

        internal void EnabledChanged()
        {
            if (m_Enabled) {
                ActiveChanged(true);
            } else if (m_Live) {
                m_Live = false;
                Player.Send(this, "OnDisable");
            }
        }

        internal void Destroying()
        {
            if (m_Live) {
                m_Live = false;
                Player.Send(this, "OnDisable");
            }
            if (m_Awoken) Player.Send(this, "OnDestroy");
            StopAllCoroutines();
            CancelInvoke();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Player.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = Player.Call(this, methodName, value) as IEnumerator;
            return routine == null ? null : Player.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine)
        {
            if (m_Coroutines == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray()) {
                if (c.m_Routine == routine) c.Stop();
            }
        }

        public void StopCoroutine(string methodName)
        {
            if (m_Coroutines == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray()) {
                if (c.m_MethodName == methodName) c.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) => Player.Invoke(this, methodName, time, -1f);
        public void CancelInvoke() => Player.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Player.CancelInvoke(this, methodName);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new();
        internal string m_MethodName;
        internal object m_Wait;
        internal int m_Frame;
        internal float m_Until;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner?.m_Coroutines?.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        bool m_Done;

        public bool isDone => m_Done;
        /// <summary>
        /// Only 0 or 1 is given, with nothing in between, unlike Unity, which reports partial
        /// progress while the operation runs.
        /// </summary>
        public float progress => m_Done ? 1f : 0f;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }

        protected internal void SetDone()
        {
            if (m_Done) return;
            m_Done = true;
            m_Completed?.Invoke(this);
        }
    }
}
