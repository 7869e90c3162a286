// Stand-in for UnityEngine: Object (identity, destroy, find, instantiate with reference remapping), ScriptableObject, Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextId;
        private int instanceId = --nextId;
        private string objectName = "";
        // The native half is gone: the object compares equal to null from then on.
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? (c.gameObject != null ? c.gameObject.name : "") : objectName; }
            set { if (this is Component c) { if (c.gameObject != null) c.gameObject.name = value; } else objectName = value ?? ""; }
        }

        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other == null ? destroyed : ReferenceEquals(this, other);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object x, Object y) { bool a = Dead(x), b = Dead(y); return a || b ? a && b : ReferenceEquals(x, y); }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !Dead(o);

        // ---- destroying

        public static void Destroy(Object obj) { if (!Dead(obj)) Engine.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Given a child object, this stub marks its root as kept; Unity applies
            // DontDestroyOnLoad only to root objects and warns about others.
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        // ---- finding (active scene objects only)

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>(typeof(T), false).ToArray();
        public static Object[] FindObjectsOfType(Type type) => Engine.Find<Object>(type, false).ToArray();

        // ---- copying

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, position, rotation);

        private static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) where T : Object
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Objects that are neither game objects nor components are copied shallowly here,
                // so their lists, arrays and other referenced objects stay shared with the
                // original; Unity's Instantiate copies their serialized fields instead.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = --nextId;
                copy.objectName = original.objectName + "(Clone)";
                if (copy is ScriptableObject so) Engine.assets.Add(so);
                return (T)copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            Transform t = root.transform;
            if (parent != null) t.SetParentRaw(parent, worldStays);
            if (pos.HasValue) t.position = pos.Value;
            if (rot.HasValue) t.rotation = rot.Value;
            Engine.Sync(root);
            return (T)map[original];
        }

        // Pass one: objects, transforms and empty components, without waking anything.
        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, true);
            go.activeSelfRaw = src.activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            src.transform.CopyLocalTo(go.transform);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabledRaw = b.enabledRaw;
                if (nc is MonoBehaviour mb) Engine.behaviours.Add(mb);
                map[c] = nc;
            }
            foreach (Transform ch in src.transform.children.ToArray())
            {
                if (ch.destroyed) continue;
                GameObject cc = CopyTree(ch.gameObject, map);
                cc.transform.parentRaw = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        private static readonly HashSet<Type> CoreTypes = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type k = t; k != null && !CoreTypes.Contains(k) && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.Add(f);
            return fieldCache[t] = list.ToArray();
        }

        // Pass two: every field of the component class hierarchy, references into the copied tree remapped.
        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            // Every instance field is copied here, including private fields without SerializeField
            // and fields marked NonSerialized; Unity's Instantiate copies only serialized fields
            // and leaves the rest at their initial values.
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                var na = (Array)a.Clone();
                if (!et.IsValueType) for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            // serializable classes of the game or the engine are copied deeply, as the engine serializer would
            if (Attribute.IsDefined(t, typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!Attribute.IsDefined(f, typeof(NonSerializedAttribute))) f.SetValue(copy, CopyValue(f.GetValue(v), map));
                return copy;
            }
            return v;
        }
    }

    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { Engine.assets.Add(this); }
        /// <summary>
        /// No Awake or OnEnable runs on the new instance in this stub, while Unity's CreateInstance
        /// calls them.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static partial class Resources
    {
        // Everything loaded: inactive objects and assets too.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.Find<T>(typeof(T), true).ToArray();
    }


    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}
