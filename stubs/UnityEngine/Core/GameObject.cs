// Stand-in for UnityEngine: GameObject, Component, Behaviour, MonoBehaviour, Scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true;
        internal bool asset, dontDestroy;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }
        public GameObject(string name, params Type[] components) : this(name, false, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool raw)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfRaw;
        public bool activeInHierarchy { get { for (Transform t = transform; t != null; t = t.parentRaw) if (!t.gameObject.activeSelfRaw) return false; return true; } }
        public Scene scene { get { GameObject r = transform.root.gameObject; return r.asset ? default : new Scene(r.dontDestroy ? 2 : 1); } }
        // Awake, Update and the rest run only for scene objects that are active in the hierarchy.
        internal bool Live => !destroyed && !transform.root.gameObject.asset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (activeSelfRaw == value) return;
            activeSelfRaw = value;
            Engine.Sync(this);
        }


        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (destroyed) throw new InvalidOperationException("The object has been destroyed.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.SwapForRect();
                return transform;
            }
            // This stub honours at most two required types per attribute, matching its
            // RequireComponent, which holds two; Unity's RequireComponent can name three.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { rc.m_Type0, rc.m_Type1 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
                Engine.Sync(mb);
            }
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (Component c in components) if (c is T t && !c.destroyed) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(transform, includeInactive, l, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(transform, includeInactive, l, false); return l.ToArray(); }

        private static bool Collect<T>(Transform t, bool includeInactive, List<T> into, bool first)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return false;
            foreach (Component c in t.gameObject.components)
                if (c is T x && !c.destroyed) { into.Add(x); if (first) return true; }
            foreach (Transform ch in t.children.ToArray())
                if (!ch.destroyed && Collect(ch, includeInactive, into, first) && first) return true;
            return false;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(true);
        /// <summary>
        /// The includeInactive argument is ignored, and both overloads also search inactive
        /// objects; in Unity the parameterless GetComponentInParent and a false argument skip
        /// components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentRaw)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// A tag that is not defined just compares false in this stub; Unity reports an error for
        /// an undefined tag.
        /// </summary>
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public partial class Behaviour : Component
    {
        internal bool enabledRaw = true;
        public bool enabled
        {
            get { return enabledRaw; }
            set { if (enabledRaw == value) return; enabledRaw = value; if (this is MonoBehaviour mb) Engine.Sync(mb); }
        }
        public bool isActiveAndEnabled => enabledRaw && !destroyed && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        // lifecycle state: Awake done, OnEnable in force, Start done
        internal bool awoken, onEnabled, started;
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        private readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public bool IsValid() => handle != 0;
    }
}
