// Stand-in for the Unity engine (UnityEngine.Object): null semantics of destroyed objects, Instantiate with the copy of
// serialized fields and remapping of references into the copied hierarchy, Destroy at the end of the frame,
// DontDestroyOnLoad and FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private string objectName;
        internal bool destroyed;
        internal readonly int instanceId = ++nextId;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.sceneName = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineHost.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                // Only active game objects and their components are searched, so instances of
                // other Object kinds, such as ScriptableObjects, are never found here; Unity also
                // returns loaded objects of those kinds.
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
                }
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return (T)(Object)CloneHierarchy(go, parent);
            if (original is Component c)
            {
                GameObject clone = CloneHierarchy(c.gameObject, parent);
                int index = c.gameObject.components.IndexOf(c);
                return (T)(Object)clone.components[index];
            }
            // The copy shares the original's instanceId, and so its hash code, and its reference
            // fields point at the same objects as the original's. It also ignores parent. Unity
            // gives a clone a new instance ID and copies its serialized data.
            T copy = (T)original.MemberwiseClone();
            copy.objectName = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneObject(original, map);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyFields(source, pair.Value, source.GetType(), map);
                }
            }
            Transform ct = clone.transform;
            RectTransform.CopyLayout(original.transform, ct);
            if (parent != null) ct.SetParent(parent, false);
            else clone.sceneName = SceneManagement.SceneManager.ActiveSceneName;
            clone.RefreshActivation();
            return clone;
        }

        private static GameObject CloneObject(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name, false);
            clone.activeSelfField = original.activeSelfField;
            map[original] = clone;
            map[original.transform] = clone.transform;
            RectTransform.CopyLayout(original.transform, clone.transform);
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                Component copy = clone.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                map[c] = copy;
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childClone = CloneObject(child.gameObject, map);
                childClone.transform.SetParentInternal(clone.transform);
            }
            return clone;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            // Any field type passes this test, so a public Dictionary, delegate or
            // non-[Serializable] class field is still copied. CopyValue then gives the clone the
            // same instance as the original. Unity does not serialize such fields, so in Unity the
            // clone keeps its own initial value.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(f)) yield return f;
                }
            }
        }

        /// <summary>As Unity's serializer does when it makes a component: serialized strings, arrays, lists and
        /// [Serializable] classes are never null.</summary>
        internal static void InitSerialized(object target, Type type, int depth)
        {
            if (depth > 7) return;
            Type stopAt = typeof(Object).IsAssignableFrom(type) ? typeof(Object) : typeof(object);
            foreach (FieldInfo f in SerializedFields(type, stopAt))
            {
                object current = f.GetValue(target);
                if (current != null)
                {
                    foreach (object item in current is IList items ? items : new[] { current })
                    {
                        if (item != null && IsSerializableClass(item.GetType())) InitSerialized(item, item.GetType(), depth + 1);
                    }
                    continue;
                }
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray && t.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsSerializableClass(t))
                {
                    object value = NewSerialized(t);
                    InitSerialized(value, t, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        private static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;

        /// <summary>An instance as Unity's serializer makes one: by its parameterless constructor, else without one.</summary>
        internal static object NewSerialized(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map)
        {
            Type stopAt = typeof(Object).IsAssignableFrom(type) ? typeof(Object) : typeof(object);
            foreach (FieldInfo f in SerializedFields(type, stopAt))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map));
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, type.GetGenericArguments()[0], map));
                return copy;
            }
            if (value is Events.UnityEventBase ev) return ev.CloneFor(map);
            if (type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, clone, type, map);
            return clone;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public readonly float min;
        public MinAttribute(float min) { this.min = min; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public readonly int minLines, maxLines;
        public TextAreaAttribute() { minLines = 3; maxLines = 3; }
        public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
