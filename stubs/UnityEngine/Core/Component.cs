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
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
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
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Begin(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this && !routine.done) routine.Kill(); }
        // As in Unity, a name stops only coroutines started by name, and nothing here starts one by name.
        public void StopCoroutine(string methodName) { }
        public void StopCoroutine(IEnumerator routine) => Coroutine.Stop(EngineLoop.coroutines.FindAll(c => c.owner == this && c.root == routine && !c.done));
        public void StopAllCoroutines() => Coroutine.Stop(EngineLoop.coroutines.FindAll(c => c.owner == this && !c.done));

        public void Invoke(string methodName, float time) => EngineLoop.invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, at = Time.time + time, rate = -1f });
        /// <summary>
        /// A repeat rate of zero or less gives a single call here, because RunInvokes reschedules
        /// only positive rates. Unity rejects such a rate with an exception.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.invokes.Add(new EngineLoop.PendingInvoke { target = this, method = methodName, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking() => EngineLoop.invokes.Exists(i => i.target == this);
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Exists(i => i.target == this && i.method == methodName);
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
