// Stand-in for UnityEngine.GameObject (Unity is not rebuilt here): components, active state,
// Find and SendMessage over the objects of the running scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool m_Active = true;
        Transform m_Transform;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.Attach(this);
            components.Add(m_Transform);
            if (register) Engine.Register(this);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !m_Active) return false;
                Transform p = m_Transform.parent;
                return p == null ? Engine.IsInScene(this) : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            bool now = activeInHierarchy;
            if (was != now) ActivationChanged(now, true);
        }

        internal void SetActiveSilently(bool value) { m_Active = value; }

        /// <summary>Sends Awake/OnEnable (or OnDisable and stops coroutines, and Animators go back
        /// to their default state) through the subtree whose own flags are on.</summary>
        internal void ActivationChanged(bool active, bool root = false)
        {
            if (!m_Active && !root) return;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (active) mb.OnBecameActive();
                    else mb.OnBecameInactive();
                }
                else if (c is Animator animator && !active) animator.ReturnToDefaultState();
            }
            for (int i = 0; i < m_Transform.childCount; i++) m_Transform.GetChild(i).gameObject.ActivationChanged(active);
        }

        /// <summary>Awake and OnEnable of a new object tree, once it stands in the scene.</summary>
        internal void RunCreationMessages()
        {
            if (activeInHierarchy) ActivationChanged(true, true);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentSilently(type);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.OnBecameActive();
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>The components of this type on the object and its active descendants.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>(GetComponents<T>());
            for (int i = 0; i < m_Transform.childCount; i++)
            {
                GameObject child = m_Transform.GetChild(i).gameObject;
                if (child.activeSelf) list.AddRange(child.GetComponentsInChildren<T>());
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour)) continue;
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A component without the method is skipped, and if no component has it nothing is
                // reported, whereas Unity's SendMessage by default (RequireReceiver) logs an error
                // when no receiver is found.
                if (m == null) continue;
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        /// <summary>The active object of this name anywhere in the scene ("a/b" walks a path).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject root in Engine.Roots())
            {
                if (!root.activeInHierarchy) continue;
                if (parts.Length > 1)
                {
                    if (root.name != parts[0]) continue;
                    Transform t = root.transform.Find(name.Substring(parts[0].Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    continue;
                }
                GameObject found = FindInTree(root, name);
                if (found != null) return found;
            }
            return null;
        }

        static GameObject FindInTree(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return null;
            if (go.name == name) return go;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject found = FindInTree(go.transform.GetChild(i).gameObject, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
