// Stand-in for the Unity engine (UnityEngine.GameObject, Component, Behaviour): components, activation and the
// Awake / OnEnable / OnDisable lifecycle as Unity runs it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal string sceneName;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false)
        {
            RefreshActivation();
        }

        internal GameObject(string name, bool unused)
        {
            EngineHost.EnsureContext();
            this.name = name;
            sceneName = SceneManagement.SceneManager.ActiveSceneName;
            // Every object gets a RectTransform here, while Unity gives a new GameObject a plain
            // Transform.
            var t = new RectTransform();
            t.owner = this;
            components.Add(t);
            EngineHost.Register(this);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.owner.activeSelfField) return false;
                }
                return !destroyed;
            }
        }

        internal string SceneOf() => transform.root.gameObject.sceneName;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            RefreshActivation();
        }

        /// <summary>Brings every behaviour below this object to the state its activation asks for.</summary>
        internal void RefreshActivation()
        {
            if (destroyed) return;
            bool active = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b) b.RefreshState(active);
            }
            if (!active) EngineHost.StopCoroutinesOf(this);
            foreach (Transform child in transform.children.ToArray()) child.owner.RefreshActivation();
        }

        internal Component CreateComponent(Type type)
        {
            // A request for a Transform or RectTransform returns the object's own one in this
            // stub, while Unity will not add a second Transform.
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            InitSerialized(c, type, 0);
            c.owner = this;
            components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null) CreateComponent(req.m_Type0);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = CreateComponent(componentType);
            if (c is Behaviour b) b.RefreshState(activeInHierarchy);
            return c;
        }

        internal Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();

        /// <summary>
        /// Only an exact name matches in this stub, while Unity also reads a name that contains '/'
        /// as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineHost.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        /// <summary>As Unity does: the object itself is always searched, its children only when active.</summary>
        public T GetComponentInChildren<T>()
        {
            T found = owner.GetComponent<T>();
            if (found != null || !owner.activeInHierarchy) return found;
            foreach (Transform child in owner.transform.children)
            {
                found = child.owner.activeInHierarchy ? child.GetComponentInChildren<T>() : default;
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(owner.transform, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> list)
        {
            if (!t.owner.activeInHierarchy) return;
            list.AddRange(t.owner.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.owner.activeInHierarchy) continue;
                T found = t.owner.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken;
        internal bool enabledState;
        internal bool started;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                RefreshState(owner.activeInHierarchy);
            }
        }

        public bool isActiveAndEnabled => enabledState;

        internal void RefreshState(bool active)
        {
            if (destroyed) return;
            if (active && !awoken)
            {
                awoken = true;
                EngineHost.CallMagic(this, "Awake");
            }
            bool shouldEnable = active && enabledField && !destroyed && !owner.destroyed;
            if (shouldEnable && !enabledState)
            {
                enabledState = true;
                EngineHost.CallMagic(this, "OnEnable");
            }
            else if (!shouldEnable && enabledState)
            {
                enabledState = false;
                EngineHost.CallMagic(this, "OnDisable");
            }
        }
    }
}
