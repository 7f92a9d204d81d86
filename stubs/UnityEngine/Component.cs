// Stand-in for Unity's Component, Behaviour and MonoBehaviour (Unity is not rebuilt here): the
// messages Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy and coroutines,
// driven by Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject m_GameObject;

        internal void Attach(GameObject go) { m_GameObject = go; }

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.transform; } }

        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        internal virtual void OnEnabledChanged() { }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine: a stack of iterators (nested ones on top) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int resumeFrame;
        float resumeTime;
        Coroutine waitFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal bool Ready
        {
            get { return !done && Time.frameCount >= resumeFrame && Time.time >= resumeTime && (waitFor == null || waitFor.done); }
        }

        /// <summary>Runs until the next yield that waits, or to the end.</summary>
        internal void Advance()
        {
            waitFor = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is Coroutine other) { if (other.done) continue; waitFor = other; return; }
                if (y is WaitForSeconds w) { resumeTime = Time.time + w.seconds; resumeFrame = Time.frameCount + 1; return; }
                resumeFrame = Time.frameCount + 1;
                return;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        /// <summary>
        /// Only these messages are ever sent. Unity also sends FixedUpdate, OnGUI, collision,
        /// trigger and application messages, and none of those reach a MonoBehaviour here.
        /// </summary>
        static readonly string[] messageNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };

        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal MethodInfo Message(string name)
        {
            Type type = GetType();
            Dictionary<string, MethodInfo> map;
            lock (messageCache)
            {
                if (!messageCache.TryGetValue(type, out map))
                {
                    map = new Dictionary<string, MethodInfo>();
                    foreach (string n in messageNames)
                    {
                        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        {
                            MethodInfo m = t.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                            if (m != null) { map[n] = m; break; }
                        }
                    }
                    messageCache[type] = map;
                }
            }
            map.TryGetValue(name, out MethodInfo found);
            return found;
        }

        /// <summary>Sends a message; an exception is logged and the frame goes on, as in Unity.</summary>
        internal void Call(string message)
        {
            MethodInfo m = Message(message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(this, null);
                if (message == "Start" && result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal void OnBecameActive()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Engine.Track(this);
                Call("Awake");
            }
            if (enabled && gameObject.activeInHierarchy) Call("OnEnable");
        }

        internal void OnBecameInactive()
        {
            if (awoken && enabled) Call("OnDisable");
            StopAllCoroutines();
        }

        internal override void OnEnabledChanged()
        {
            if (!awoken || !gameObject.activeInHierarchy) return;
            Call(enabled ? "OnEnable" : "OnDisable");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            Advance(c);
            if (c.done) coroutines.Remove(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.routine, routine)) c.done = true;
            coroutines.RemoveAll(c => c.done);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
        }

        /// <summary>A coroutine that throws is logged and ends, as in Unity.</summary>
        static void Advance(Coroutine c)
        {
            try { c.Advance(); }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
            }
        }

        /// <summary>Resumes the coroutines whose wait is over (once a frame, after Update).</summary>
        internal void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.Ready || destroyed || !gameObject.activeInHierarchy) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
