// Stand-in for Unity: scenes, built from the build's scene list src/Assets/Scenes.json (each scene is a list of prefabs).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal int handle, buildIndex;
        internal string name;
        internal bool loaded = true;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object other) => other is Scene s && s.data == data;
        public override int GetHashCode() => data?.handle ?? 0;
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static SceneData active, kept;
        static int lastHandle;
        static List<KeyValuePair<string, string[]>> build;
        static readonly List<Pending> pending = new List<Pending>();
        sealed class Pending { public AsyncOperation op; public int index, frame; public LoadSceneMode mode; public SceneData unload; }

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            build = null;
            kept = null;
            active = new SceneData { handle = ++lastHandle, name = "Untitled", buildIndex = -1 };
            loaded.Add(active);
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            if (scene == null || !scene.loaded) scene = active;
            go.sceneData = scene;
            scene.roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
            go.sceneData = null;
        }
        internal static List<GameObject> Roots(GameObject go) => go.sceneData?.roots ?? new List<GameObject>();
        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go.dormant) return;
            if (go.tf.parentTf != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (kept == null) kept = new SceneData { handle = ++lastHandle, name = "DontDestroyOnLoad", buildIndex = -1 };
            RemoveRoot(go);
            AddRoot(go, kept);
        }

        static List<KeyValuePair<string, string[]>> Build()
        {
            if (build != null) return build;
            build = new List<KeyValuePair<string, string[]>>();
            string file = Path.Combine(Application.dataPath, "Scenes.json");
            if (!File.Exists(file)) { Debug.LogWarning("No scene list at " + file); return build; }
            foreach (var s in JObject.Parse(File.ReadAllText(file))["scenes"])
                build.Add(new KeyValuePair<string, string[]>((string)s["name"], s["prefabs"]?.ToObject<string[]>() ?? new string[0]));
            return build;
        }

        public static Scene GetActiveScene() => new Scene(active);
        /// <summary>
        /// Only an exact scene name matches here, unlike Unity, which also finds a loaded scene by
        /// its asset path.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene(loaded.Find(d => d.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded || scene.data == kept) return false;
            active = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), sceneName, mode, 0);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, "#" + sceneBuildIndex, mode, 0);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(IndexOf(sceneName), sceneName, mode, 1);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneBuildIndex, "#" + sceneBuildIndex, mode, 1);

        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(scene.data);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Unload(loaded.Find(d => d.name == sceneName));

        /// <summary>
        /// A path is cut to its bare file name before the lookup, so "Levels/Main.unity" and "Main"
        /// pick the same entry, unlike Unity, where a full path selects that exact scene.
        /// </summary>
        static int IndexOf(string name)
        {
            name = Path.GetFileNameWithoutExtension(name);
            return Build().FindIndex(s => s.Key == name);
        }
        static AsyncOperation Queue(int index, string name, LoadSceneMode mode, int delay)
        {
            if (index < 0 || index >= Build().Count)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add(new Pending { op = op, index = index, mode = mode, frame = Time.frameCount + delay });
            return op;
        }
        static AsyncOperation Unload(SceneData scene)
        {
            if (scene == null || !scene.loaded || scene == kept) return null;
            if (loaded.Count <= 1) { Debug.LogWarning("Unloading the last loaded scene " + scene.name + " is not supported."); return null; }
            var op = new AsyncOperation();
            pending.Add(new Pending { op = op, unload = scene, frame = Time.frameCount + 1 });
            return op;
        }

        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                var p = pending[0];
                p.op.progress = 0.9f;
                if (Time.frameCount < p.frame || !p.op.allowSceneActivation) return;
                pending.RemoveAt(0);
                if (p.unload != null) Drop(p.unload);
                else Load(p.index, p.mode);
                p.op.Complete();
            }
        }

        static void Drop(SceneData scene)
        {
            scene.loaded = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.Count > 0 ? loaded[0] : null;
            foreach (var go in scene.roots.ToArray()) EngineLoop.DestroyNow(go);
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var def = Build()[index];
            var scene = new SceneData { handle = ++lastHandle, name = def.Key, buildIndex = index };
            var old = loaded.ToArray();
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                foreach (var s in old)
                {
                    foreach (var go in s.roots.FindAll(g => (g.hideFlags & HideFlags.DontSave) == HideFlags.DontSave)) KeepOnLoad(go);
                    Drop(s);
                }
            }
            var made = new List<GameObject>();
            foreach (var prefab in def.Value)
            {
                var template = Assets.Named(prefab, typeof(GameObject)) as GameObject;
                if (template == null) Debug.LogError("Scene '" + def.Key + "': prefab '" + prefab + "' not found");
                else made.Add(Cloner.CloneForScene(template, scene));
            }
            foreach (var go in made) if (go.activeInHierarchy) EngineLoop.Activate(go);
        }
    }
}
