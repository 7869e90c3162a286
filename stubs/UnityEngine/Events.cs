// Stand-in for UnityEngine.Events: UnityAction, UnityEvent (runtime and persistent listeners).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A listener saved with the object (a target and a method name); copied with it, remapped like any reference.
    [Serializable]
    public partial class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract partial class UnityEventBase
    {
        private List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        public int GetPersistentEventCount() => persistentCalls.Count;
        public string GetPersistentMethodName(int index) => persistentCalls[index].methodName;
        // How the game's scenes wire a button to a method (the editor does this in the engine).
        public void AddPersistentListener(Object target, string methodName) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        protected void Fire(object[] args)
        {
            foreach (PersistentCall p in persistentCalls.ToArray())
            {
                if (p.target == null) continue;
                // The method is looked up by name alone, so an overloaded method makes GetMethod
                // throw AmbiguousMatchException in this stub, unlike Unity, which picks the
                // overload by the argument type saved with the call.
                MethodInfo m = p.target.GetType().GetMethod(p.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) continue;
                try { m.Invoke(p.target, m.GetParameters().Length == args.Length ? args : null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            foreach (Delegate d in runtime.ToArray())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke() => Fire(new object[0]);
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void Invoke(T0 arg0) => Fire(new object[] { arg0 });
    }
}
