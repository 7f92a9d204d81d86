// Stand-in for UnityEngine.Object (Unity is not rebuilt here): names, instantiation with Unity's
// reference remapping, deferred Destroy, and the "destroyed object equals null" rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        string m_Name = string.Empty;
        internal bool destroyed;
        internal bool isAsset;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject can be copied here: any other original, such as a component, fails
            // this cast with InvalidCastException, whereas Unity copies the component's whole
            // GameObject and returns the copied component.
            return Cloner.CloneGameObject((GameObject)original);
        }

        public static void Destroy(Object obj) { if (!ReferenceEquals(obj, null)) Engine.ScheduleDestroy(obj); }

        /// <summary>
        /// Empty in this stub, since it loads no scenes; in Unity the target's root object is kept
        /// alive when another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    /// <summary>Copies GameObjects the way Instantiate does: a fresh object per component, its
    /// serialized fields copied, and references into the copied hierarchy pointed at the copies.</summary>
    static class Cloner
    {
        public static GameObject CloneGameObject(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            root.name = original.name + "(Clone)";
            root.transform.localPosition = original.transform.localPosition;
            root.transform.localRotation = original.transform.localRotation;
            root.transform.localScale = original.transform.localScale;
            Engine.Register(root);
            root.RunCreationMessages();
            return root;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, false);
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.SetActiveSilently(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                Component nc = copy.AddComponentSilently(c.GetType());
                map[c] = nc;
            }
            for (int i = 0; i < original.transform.childCount; i++)
            {
                GameObject child = CloneTree(original.transform.GetChild(i).gameObject, map);
                child.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        public static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false) || IsEngineType(t);
                    if (!serialized || f.IsInitOnly || !IsSerializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array arr)
            {
                Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || value is string) return value;
            object inner = Activator.CreateInstance(t);
            CopyFields(value, inner, map);
            return inner;
        }
    }
}
