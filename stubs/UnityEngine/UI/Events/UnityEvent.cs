// Stand-in for Unity: UnityEvent and UnityAction, events that keep runtime listeners and call them in order.
using System;
using System.Collections.Generic;
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners added from code are not serialized; a serialized event (inspector calls) has none in the stand-in.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> listeners;

        protected void AddDelegate(Delegate d) { if (d != null) (listeners ??= new List<Delegate>()).Add(d); }
        protected void RemoveDelegate(Delegate d) { listeners?.RemoveAll(l => l.Equals(d)); }
        protected Delegate[] Snapshot() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
        public void RemoveAllListeners() { listeners?.Clear(); }
        public int GetPersistentEventCount() => 0;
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
        public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }
}
