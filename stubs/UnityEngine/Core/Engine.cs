// Stand-in for the Unity player loop: StandIn (frames), the object registry, lifecycle messages, Time, Debug, Application, Screen.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class StandIn
    {
        // File where PlayerPrefs persist (one "key<TAB>value" a line); set before anything reads a pref.
        public static string PrefsPath;

        // One engine frame: time, pending Start calls, canvases and pointer events, Update, LateUpdate, canvases, then the end-of-frame destroys.
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            MonoBehaviour[] all = Engine.behaviours.ToArray();
            foreach (MonoBehaviour b in all)
                if (!b.started && b.awoken && Engine.Running(b)) { b.started = true; Engine.Send(b, "Start"); }
            Canvas.UpdateCanvases();
            EventSystems.EventSystem.Process();
            foreach (MonoBehaviour b in all) if (b.started && Engine.Running(b)) Engine.Send(b, "Update");
            foreach (MonoBehaviour b in all) if (b.started && Engine.Running(b)) Engine.Send(b, "LateUpdate");
            Canvas.UpdateCanvases();
            Engine.FlushDestroyQueue();
            InputState.EndFrame();
        }

        // Turns a subtree into an asset (a prefab): outside the scene, never woken, found only by Resources.
        public static void MakeAsset(GameObject go)
        {
            go.transform.SetParentRaw(null, false);
            go.asset = true;
            Engine.Sync(go);
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static bool Running(MonoBehaviour b) => !b.destroyed && b.enabledRaw && b.gameObject.Live;

        internal static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (Type k = type; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        // Calls a lifecycle message; an exception is logged and the frame goes on, as in the engine.
        internal static void Send(MonoBehaviour b, string name)
        {
            MethodInfo m = Message(b.GetType(), name);
            if (m == null) return;
            // Only methods with no parameters are found and invoked. A Start that returns
            // IEnumerator is therefore only called here, so none of its body runs, while Unity
            // runs it as a coroutine.
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // Brings one behaviour's Awake/OnEnable/OnDisable state in line with its object and flag.
        internal static void Sync(MonoBehaviour b)
        {
            if (b.destroyed) return;
            bool live = b.gameObject.Live;
            if (live && !b.awoken) { b.awoken = true; Send(b, "Awake"); if (b.destroyed) return; live = b.gameObject.Live; }
            bool should = live && b.enabledRaw;
            if (should && !b.onEnabled) { b.onEnabled = true; Send(b, "OnEnable"); }
            else if (!should && b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
        }

        // After an object was (de)activated or moved: every behaviour below it catches up.
        internal static void Sync(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
            // an inactive child has nothing awake or enabled to change
            foreach (Transform ch in go.transform.children.ToArray()) if (ch.gameObject.activeSelfRaw) Sync(ch.gameObject);
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        internal static void FlushDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) if (!o.destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                go.activeSelfRaw = false;
                Sync(go);
                go.transform.parentRaw?.children.Remove(go.transform);
                go.transform.parentRaw = null;
                Kill(go);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                    if (mb.awoken) Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
                // A destroyed ScriptableObject gets no OnDisable or OnDestroy here, while Unity
                // sends it both.
                if (o is ScriptableObject so) assets.Remove(so);
            }
        }

        private static void Kill(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (mb.awoken) Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
            foreach (Transform ch in go.transform.children.ToArray()) Kill(ch.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        internal static List<T> Find<T>(Type type, bool everything) where T : class
        {
            var found = new List<T>();
            if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (GameObject go in objects) if (everything || go.Live) found.Add(go as T);
            if (!typeof(GameObject).IsAssignableFrom(type))
                foreach (GameObject go in objects.ToArray())
                {
                    if (!everything && !go.Live) continue;
                    foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c as T);
                }
            if (everything || !typeof(Component).IsAssignableFrom(type))
                foreach (ScriptableObject a in assets) if (!a.destroyed && type.IsInstanceOfType(a)) found.Add(a as T);
            return found;
        }
    }

    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt)
        {
            // deltaTime is dt times timeScale with no cap here, while Unity clamps it to
            // Time.maximumDeltaTime.
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    /// <summary>
    /// Only two kinds here, and Exception is 1. In Unity, LogType.Exception is 4, with Assert,
    /// Warning and Log numbered between Error and Exception.
    /// </summary>
    public enum LogType { Error, Exception }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        // Without a listener, messages go to the console.
        public static event LogCallback logMessageReceived;
        internal static void Log(LogType type, string text, string stack = "")
        {
            // With a listener, the message goes only to that listener and never to the console,
            // while Unity writes to its log either way.
            if (logMessageReceived != null) logMessageReceived(text, stack, type);
            else Console.WriteLine(text);
        }
    }

    public static partial class Debug
    {
        public static void LogError(object message) => Application.Log(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception e) => Application.Log(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
    }

    public static partial class Screen
    {
        // settable by the host; the engine's own are read-only
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
