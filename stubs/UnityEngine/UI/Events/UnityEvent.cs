// Stand-in for Unity: UnityEvent and UnityAction, events that keep runtime listeners and call them in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call wired in an asset: {"calls": [{"target": "./Path", "method": "Name", "argument": "value"}]}; a GameObject target
    // finds the method on itself or its components. Without an argument, a dynamic event's value is passed on.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(object[] dynamicArgs)
        {
            var targets = target is GameObject g ? new Object[] { g }.Concat(g.GetComponents<Component>()) : new[] { target };
            foreach (var t in targets)
                foreach (var m in t.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == method))
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 0) { m.Invoke(t, null); return; }
                    if (ps.Length == 2 && dynamicArgs.Length == 2) { m.Invoke(t, dynamicArgs); return; }
                    if (ps.Length != 1) continue;
                    if (argument != null) { m.Invoke(t, new[] { Convert(argument, ps[0].ParameterType) }); return; }
                    if (dynamicArgs.Length == 1 && ps[0].ParameterType.IsInstanceOfType(dynamicArgs[0])) { m.Invoke(t, dynamicArgs); return; }
                }
            Debug.LogWarning("Persistent call " + method + " not found on " + target);
        }

        static object Convert(string value, Type type) => type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    // Listeners added from code are not serialized; calls wired in an asset are, and run first.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> listeners;
        [SerializeField] List<PersistentCall> calls;

        protected void AddDelegate(Delegate d) { if (d != null) (listeners ??= new List<Delegate>()).Add(d); }
        protected void RemoveDelegate(Delegate d) { listeners?.RemoveAll(l => l.Equals(d)); }
        protected Delegate[] Snapshot(params object[] args)
        {
            if (calls != null) foreach (var c in calls.ToArray()) if (c.target) c.Invoke(args);
            return listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
        }
        public void RemoveAllListeners() { listeners?.Clear(); }
        public int GetPersistentEventCount() => calls?.Count ?? 0;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0) { foreach (var d in Snapshot(arg0)) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1) => Snapshot(arg0, arg1); // its calls are wired in assets
    }
}
