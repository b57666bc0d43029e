// Stand-in for Unity: the player's frame loop (fixed 1/60 s frames), Time, message dispatch by reflection, activation and destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Inside FixedUpdate this keeps the frame's time, because the fixed-step loop in Step
        /// changes only deltaTime. Unity returns Time.fixedTime there.
        /// </summary>
        public static float time { get; internal set; }
        /// <summary>
        /// Step sets this to exactly 1/60 s times timeScale, whereas Unity measures the real length
        /// of the frame.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This is the frame clock, which moves 1/60 s per Step and stands still within a frame.
        /// Unity's value is real elapsed time that also advances during a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;
        public static bool HasQuit { get; private set; }
        internal static bool quitRequested;
        internal static int building;
        static double clock, unscaledClock, fixedClock;
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
        internal static int phase = -1, pass;

        internal sealed class PendingInvoke { public MonoBehaviour target; public string method; public float at, rate; }

        public static void Step()
        {
            Time.frameCount++;
            unscaledClock += 1.0 / 60.0;
            Time.unscaledTime = (float)unscaledClock;
            Time.deltaTime = FrameTime * Time.timeScale;
            clock += Time.timeScale / 60.0;
            Time.time = (float)clock;
            var snap = live.ToArray();
            foreach (var c in snap) if (Runnable(c) && !c.started) { c.started = true; Send(c, "Start"); }
            float frameDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0 && fixedClock + Time.fixedDeltaTime <= clock + 1e-6)
            {
                fixedClock += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var c in live.ToArray()) if (Runnable(c) && c.started) Send(c, "FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            foreach (var c in live.ToArray()) if (Runnable(c) && c.started) Send(c, "Update");
            RunInvokes();
            RunCoroutines(0);
            foreach (var c in live.ToArray()) if (Runnable(c) && c.started) Send(c, "LateUpdate");
            ProcessDestroys();
            SceneManager.ProcessPending();
            RunCoroutines(2);
            ProcessDestroys();
            if (quitRequested && !HasQuit) Quit();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && !HasQuit; i++) Step();
        }

        public static void Quit()
        {
            foreach (var c in live.ToArray()) if (Alive(c) && c.go.activeInHierarchy) Send(c, "OnApplicationQuit");
            HasQuit = true;
        }
        public static void Pause(bool paused) { foreach (var c in live.ToArray()) if (Alive(c) && c.go.activeInHierarchy) Send(c, "OnApplicationPause", paused); }
        public static void Focus(bool focused) { foreach (var c in live.ToArray()) if (Alive(c) && c.go.activeInHierarchy) Send(c, "OnApplicationFocus", focused); }

        public static void Reset()
        {
            foreach (var root in Roots(true)) DestroyNow(root);
            live.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = 0f;
            clock = unscaledClock = fixedClock = 0;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            HasQuit = quitRequested = false;
            SceneManager.Reset();
            Assets.Reset();
            PlayerPrefs.Reload();
        }

        public static List<GameObject> Roots() => Roots(true);
        internal static List<GameObject> Roots(bool withKept)
        {
            var l = new List<GameObject>();
            foreach (var s in SceneManager.loaded) l.AddRange(s.roots);
            if (withKept && SceneManager.kept != null) l.AddRange(SceneManager.kept.roots);
            return l;
        }

        /// <summary>
        /// A plain name finds an object only when exactly one active object has that name; two or
        /// more give null. Unity returns one of the matches.
        /// </summary>
        public static GameObject Find(string pathOrName)
        {
            if (pathOrName.Contains('/'))
            {
                var parts = pathOrName.Trim('/').Split(new[] { '/' }, 2);
                foreach (var r in Roots())
                {
                    if (r.name != parts[0]) continue;
                    var t = parts.Length > 1 ? r.transform.Find(parts[1]) : r.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            var hits = Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Where(t => t.name == pathOrName).ToList();
            return hits.Count == 1 ? hits[0].gameObject : null;
        }

        static bool Alive(Component c) => !c.destroyed && c.go != null;
        static bool Enabled(Component c) => !(c is Behaviour b) || b.enabled;
        static bool Runnable(Component c) => Alive(c) && c.awoken && Enabled(c) && c.go.activeInHierarchy;

        internal static MethodInfo FindMethod(Type type, string name, Type[] args)
        {
            var key = (type, name, args.Length == 1 ? args[0] : null);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            return methods[key] = m;
        }
        internal static bool Send(Object target, string name) => Invoke(target, FindMethod(target.GetType(), name, Type.EmptyTypes), null);
        internal static bool Send(Object target, string name, object arg) => Invoke(target, FindMethod(target.GetType(), name, new[] { arg.GetType() }), new[] { arg });
        static bool Invoke(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, args);
                if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            return true;
        }

        internal static void WakeAsset(ScriptableObject so)
        {
            Send(so, "Awake");
            if (!so.destroyed) Send(so, "OnEnable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.go.activeInHierarchy) return;
            Wake(c);
        }
        static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; live.Add(c); Send(c, "Awake"); }
            if (Alive(c) && Enabled(c) && !c.enabledCalled && c.go.activeInHierarchy) { c.enabledCalled = true; Send(c, "OnEnable"); }
        }
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.destroyed) Wake(c);
            }
            foreach (var child in go.tf.children.ToArray())
                if (child.go.activeInHierarchy) Activate(child.go);
        }
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                if (c.enabledCalled) { c.enabledCalled = false; Send(c, "OnDisable"); }
            }
            foreach (var child in go.tf.children.ToArray())
                if (child.go.selfActive) Deactivate(child.go);
        }
        internal static void ActivityChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go == null || !b.awoken || !b.go.activeInHierarchy) return;
            if (b.enabled && !b.enabledCalled) { b.enabledCalled = true; Send(b, "OnEnable"); }
            else if (!b.enabled && b.enabledCalled) { b.enabledCalled = false; Send(b, "OnDisable"); }
        }
        static void StopCoroutines(MonoBehaviour mb) => Coroutine.Stop(coroutines.FindAll(co => co.owner == mb && !co.done));

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!Object.Alive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        static void ProcessDestroys()
        {
            while (true)
            {
                int i = doomed.FindIndex(d => d.Value <= Time.time);
                if (i < 0) return;
                var obj = doomed[i].Key;
                doomed.RemoveAt(i);
                DestroyNow(obj);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj) || obj.dying) return;
            obj.dying = true;
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Transform>(true);
                foreach (var t in all) t.go.dying = true;
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var t in all) foreach (var c in t.go.comps.ToArray()) if (c.awoken && !(c is Transform)) Send(c, "OnDestroy");
                if (go.tf.parentTf != null) go.tf.parentTf.children.Remove(go.tf); else SceneManager.RemoveRoot(go);
                foreach (var t in all)
                {
                    foreach (var c in t.go.comps) Kill(c);
                    t.go.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                if (c.enabledCalled) { c.enabledCalled = false; Send(c, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                c.go.comps.Remove(c);
                Kill(c);
            }
            else
            {
                if (obj is ScriptableObject so) { Send(so, "OnDisable"); Send(so, "OnDestroy"); }
                obj.destroyed = true;
            }
        }
        static void Kill(Component c)
        {
            c.destroyed = true;
            live.Remove(c);
            if (c is MonoBehaviour mb) { StopCoroutines(mb); invokes.RemoveAll(i => i.target == mb); }
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                if (inv.rate > 0f) inv.at += inv.rate; else invokes.Remove(inv);
                var m = FindMethod(inv.target.GetType(), inv.method, Type.EmptyTypes);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                Invoke(inv.target, m, null);
            }
        }

        static void RunCoroutines(int ph)
        {
            phase = ph;
            pass++;
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.Ready(ph)) co.Advance();
            coroutines.RemoveAll(c => c.done);
            phase = -1;
        }
    }
}
