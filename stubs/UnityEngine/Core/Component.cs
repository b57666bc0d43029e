// Stand-in for Unity: Component, Behaviour, MonoBehaviour (coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, enabledCalled;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; EngineLoop.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => isEnabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Begin(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? Type.EmptyTypes : new[] { value.GetType() });
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Coroutine.Begin(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Kill(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineLoop.coroutines.ToArray()) if (c.owner == this && c.root == routine) c.Kill(); }
        public void StopCoroutine(string methodName) { foreach (var c in EngineLoop.coroutines.ToArray()) if (c.owner == this && c.methodName == methodName) c.Kill(); }
        public void StopAllCoroutines() { foreach (var c in EngineLoop.coroutines.ToArray()) if (c.owner == this) c.Kill(); }

        public void Invoke(string methodName, float time) => EngineLoop.invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, at = Time.time + time, rate = -1f });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking() => EngineLoop.invokes.Exists(i => i.target == this);
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Exists(i => i.target == this && i.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.WakeAsset(so);
            return so;
        }
    }
}
