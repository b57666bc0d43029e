// Stand-in for Unity: asset loading from plain files under src/Assets (Resources and Data), JSON prefabs and ScriptableObjects, placeholders for missing layout and art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;
namespace UnityEngine
{
    internal static class Assets
    {
        sealed class Entry { public string full, rel, name; public bool resource; }
        static string found;
        static List<Entry> index;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Dictionary<string, List<Type>> shortNames;
        static int shortNamesAssemblies;
        static bool loadedBaseDir;
        static GameObject prefabRoot;
        const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static void Reset() { cache.Clear(); index = null; found = null; }

        internal static string DataPath()
        {
            var env = Environment.GetEnvironmentVariable("BRITETO_DATA_PATH");
            if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
            if (found != null) return found;
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "src", "Assets"))) return found = Path.Combine(d.FullName, "src", "Assets");
            return found = Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets");
        }

        static List<Entry> Index()
        {
            if (index != null) return index;
            index = new List<Entry>();
            foreach (var (folder, res) in new[] { ("Data", false), ("Resources", true) })
            {
                var dir = Path.Combine(DataPath(), folder);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var ext = Path.GetExtension(f).ToLowerInvariant();
                    if (ext == ".meta" || ext == ".cs") continue;
                    var rel = Path.GetRelativePath(dir, f).Replace('\\', '/');
                    index.Add(new Entry { full = f, rel = rel.Substring(0, rel.Length - ext.Length), name = Path.GetFileNameWithoutExtension(f), resource = res });
                }
            }
            return index;
        }

        internal static Object Resource(string path, Type want)
        {
            path = path.Trim('/');
            foreach (var e in Index())
                if (e.resource && string.Equals(e.rel, path, StringComparison.OrdinalIgnoreCase))
                {
                    var o = Adapt(Load(e.full), want);
                    if (o != null) return o;
                }
            return null;
        }
        internal static List<Object> ResourceAll(string path, Type want)
        {
            path = path.Trim('/');
            var l = new List<Object>();
            foreach (var e in Index())
                if (e.resource && (path.Length == 0 || e.rel.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)))
                {
                    var o = Adapt(Load(e.full), want);
                    if (o != null) l.Add(o);
                }
            return l;
        }
        internal static Object Named(string name, Type want)
        {
            bool path = name.Contains('/');
            foreach (var e in Index())
                if (path ? e.rel == name || e.rel.EndsWith("/" + name) : e.name == name)
                {
                    var o = Adapt(Load(e.full), want);
                    if (o != null) return o;
                }
            return null;
        }

        // A string value of an Object field: "./path" inside the prefab being loaded, else an asset's file name; a trailing
        // "#Type" picks that component of the object where the field's type (e.g. Component) does not say which.
        internal static Object Reference(string s, Type t)
        {
            if (s.Length == 0) return null;
            int hash = s.IndexOf('#');
            if (hash > 0)
            {
                var holder = Reference(s.Substring(0, hash), typeof(GameObject)) as GameObject;
                var picked = holder == null ? null : Adapt(holder, ResolveType(s.Substring(hash + 1)));
                return t.IsInstanceOfType(picked) ? picked : null;
            }
            Object o;
            if (s == "." || s.StartsWith("./"))
            {
                var tr = prefabRoot == null ? null : s == "." ? prefabRoot.tf : prefabRoot.tf.Find(s.Substring(2));
                o = tr == null ? null : Adapt(tr.go, t);
            }
            else o = Named(s, t) ?? Blank(t, s);
            if (o == null) Debug.LogWarning("Asset reference '" + s + "' (" + t.Name + ") not found");
            return o;
        }

        static Object Adapt(Object obj, Type want)
        {
            if (obj == null || want == null || want.IsInstanceOfType(obj)) return obj;
            if (obj is GameObject g && (typeof(Component).IsAssignableFrom(want) || want.IsInterface)) return g.GetComponent(want);
            // Each load of an image as a Sprite builds a new Sprite around the cached texture, so
            // two loads give two different objects. Unity's Resources.Load returns the same loaded
            // asset every time.
            if (obj is Texture2D tex && want == typeof(Sprite)) return new Sprite { texture = tex, name = tex.name };
            return null;
        }

        static Object Load(string file)
        {
            if (cache.TryGetValue(file, out var hit) && hit) return hit;
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            Object o;
            JObject j = null;
            if (ext == ".json") try { j = JObject.Parse(File.ReadAllText(file)); } catch (Exception) { }
            if (j != null && (j["components"] != null || j["children"] != null)) return Prefab(file, j, name);
            if (j != null && j["type"] != null && j["fields"] != null) return Asset(file, j, name);
            // The clip for an audio file is built without reading the file's bytes. Unity imports
            // the audio data into the clip.
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") { var tex = new Texture2D(2, 2); tex.LoadImage(File.ReadAllBytes(file)); o = tex; }
            else if (ext == ".wav" || ext == ".mp3" || ext == ".ogg") o = new AudioClip();
            else o = new TextAsset(File.ReadAllBytes(file));
            o.name = name;
            return cache[file] = o;
        }

        static Object Asset(string file, JObject j, string name)
        {
            var type = ResolveType((string)j["type"]);
            if (type == null || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                Debug.LogError("Asset " + file + ": unknown asset type '" + j["type"] + "'");
                return null;
            }
            var obj = (Object)Serial.New(type);
            obj.name = name;
            cache[file] = obj;
            var saved = prefabRoot;
            prefabRoot = null;
            EngineLoop.building++;
            try { Fill(obj, null, Apply(obj, j["fields"] as JObject, file), 0); }
            finally { EngineLoop.building--; prefabRoot = saved; }
            if (obj is ScriptableObject so) EngineLoop.WakeAsset(so);
            return obj;
        }

        static GameObject Prefab(string file, JObject j, string name)
        {
            var saved = prefabRoot;
            EngineLoop.building++;
            try
            {
                var comps = new List<KeyValuePair<Component, JObject>>();
                var root = Node(j, null, name, comps, file);
                cache[file] = root;
                prefabRoot = root;
                var given = comps.Select(p => Apply(p.Key, p.Value, file)).ToList();
                for (int i = 0; i < comps.Count; i++)
                    if (!(comps[i].Key is Transform)) Fill(comps[i].Key, comps[i].Key.go, given[i], 0);
                return root;
            }
            finally { EngineLoop.building--; prefabRoot = saved; }
        }

        static GameObject Node(JObject j, Transform parent, string defaultName, List<KeyValuePair<Component, JObject>> comps, string file)
        {
            var go = new GameObject((string)j["name"] ?? defaultName);
            go.selfActive = (bool?)j["active"] ?? true;
            if (j["tag"] != null) go.tag = (string)j["tag"];
            if (j["layer"] != null) go.layer = (int)j["layer"];
            if (parent != null) go.tf.Attach(parent);
            var claimed = new HashSet<Component>();
            foreach (JObject cj in j["components"] ?? new JArray())
            {
                var type = ResolveType((string)cj["type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Prefab " + file + ": unknown component type '" + cj["type"] + "'"); continue; }
                Component c;
                if (typeof(Transform).IsAssignableFrom(type)) c = type == typeof(RectTransform) ? go.tf.ToRect() : go.tf;
                else c = go.comps.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                claimed.Add(c);
                if (c is Behaviour b && cj["enabled"] != null) b.enabled = (bool)cj["enabled"];
                comps.Add(new KeyValuePair<Component, JObject>(c, cj["fields"] as JObject));
            }
            foreach (JObject child in j["children"] ?? new JArray()) Node(child, go.tf, "GameObject", comps, file);
            return go;
        }

        static HashSet<string> Apply(object target, JObject fields, string file)
        {
            var given = new HashSet<string>();
            if (fields == null) return given;
            foreach (var prop in fields.Properties())
            {
                var (member, type) = Member(target.GetType(), prop.Name);
                if (member == null) { Debug.LogWarning(file + ": " + target.GetType().Name + " has no field '" + prop.Name + "'"); continue; }
                try
                {
                    var value = prop.Value.ToObject(type, Serial.Serializer);
                    if (member is FieldInfo f) f.SetValue(target, value); else ((PropertyInfo)member).SetValue(target, value);
                    given.Add(member.Name);
                }
                catch (Exception e) { Debug.LogError(file + ": field '" + prop.Name + "' of " + target.GetType().Name + ": " + e.Message); }
            }
            return given;
        }

        static (MemberInfo, Type) Member(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if (f.Name == name || f.GetCustomAttributes<FormerlySerializedAsAttribute>().Any(a => a.oldName == name)) return (f, f.FieldType);
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, All);
                if (p != null && p.CanWrite) return (p, p.PropertyType);
            }
            return (null, null);
        }

        // Unity gives left-out serialized fields empty values; reference fields get blank placeholders.
        static void Fill(Object owner, GameObject host, HashSet<string> given, int depth)
        {
            foreach (var f in Serial.Fields(owner.GetType(), false))
            {
                var ft = f.FieldType;
                if ((given != null && given.Contains(f.Name)) || f.GetValue(owner) != null) continue;
                if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                {
                    // the engine's own components keep their internal references null when an asset leaves them out
                    if (depth >= 3 || f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                    var child = new GameObject(f.Name);
                    if (host != null) { if (host.tf is RectTransform) child.tf.ToRect(); child.tf.Attach(host.tf); }
                    Object value = ft == typeof(GameObject) ? child
                        : ft == typeof(RectTransform) ? child.tf.ToRect()
                        : ft == typeof(Transform) ? child.tf
                        : child.AddComponent(ft);
                    f.SetValue(owner, value);
                    foreach (var c in child.comps.ToArray()) if (!(c is Transform)) Fill(c, child, null, depth + 1);
                }
                else if (typeof(Object).IsAssignableFrom(ft)) { var b = Blank(ft, f.Name); if (b != null) f.SetValue(owner, b); }
                else if (Serial.Empty(ft) is object empty) f.SetValue(owner, empty);
            }
        }

        static Object Blank(Type t, string name)
        {
            if (t.IsAbstract || t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) return null;
            try
            {
                var o = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : (Object)Serial.New(t);
                o.name = name;
                return o;
            }
            catch (Exception) { return null; }
        }

        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (types.TryGetValue(name, out var t)) return t;
            for (int attempt = 0; attempt < 2 && t == null; attempt++)
            {
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var a in asms) if ((t = a.GetType(name)) != null && typeof(Object).IsAssignableFrom(t)) break; else t = null;
                if (t == null)
                {
                    if (shortNames == null || shortNamesAssemblies != asms.Length)
                    {
                        shortNames = new Dictionary<string, List<Type>>();
                        shortNamesAssemblies = asms.Length;
                        foreach (var a in asms)
                        {
                            Type[] all;
                            try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                            foreach (var x in all)
                                if (typeof(Object).IsAssignableFrom(x))
                                {
                                    if (!shortNames.TryGetValue(x.Name, out var l)) shortNames[x.Name] = l = new List<Type>();
                                    l.Add(x);
                                }
                        }
                    }
                    if (shortNames.TryGetValue(name, out var hits) && hits.Count == 1) t = hits[0];
                }
                if (t == null && !loadedBaseDir)
                {
                    loadedBaseDir = true;
                    foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                        try { if (!asms.Any(a => !a.IsDynamic && a.Location == dll)) Assembly.LoadFrom(dll); } catch (Exception) { }
                }
                else break;
            }
            return types[name] = t;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Assets.Resource(path, typeof(T));
        public static T[] LoadAll<T>(string path) where T : Object => Assets.ResourceAll(path, typeof(T)).Cast<T>().ToArray();
        /// <summary>
        /// The load runs synchronously, and the request is already complete when it is returned. In
        /// Unity the request finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var r = new ResourceRequest { loaded = Assets.Resource(path, typeof(T)) };
            r.Complete();
            return r;
        }
        /// <summary>
        /// Nothing is freed here; the call only returns an operation that is already complete.
        /// Unity unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
