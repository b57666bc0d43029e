// Stand-in for Unity: Instantiate's copying of a hierarchy or asset, with references into the original remapped to the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            var copy = Build(src, map);
            copy.objName = src.objName + "(Clone)";
            var t = copy.tf;
            if (parent != null) t.Attach(parent); else SceneManager.AddRoot(copy, null);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (worldStays) { t.position = src.tf.position; t.rotation = src.tf.rotation; }
            Wake(copy);
            return map[original];
        }

        internal static GameObject CloneForScene(GameObject template, SceneData scene)
        {
            var copy = Build(template, new Dictionary<Object, Object>());
            SceneManager.AddRoot(copy, scene);
            foreach (var t in copy.GetComponentsInChildren<Transform>(true)) t.go.dormant = false;
            return copy;
        }

        internal static void Wake(GameObject copy)
        {
            foreach (var t in copy.GetComponentsInChildren<Transform>(true)) t.go.dormant = false;
            if (copy.activeInHierarchy) EngineLoop.Activate(copy);
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            EngineLoop.building++;
            try
            {
                var pairs = new List<KeyValuePair<GameObject, GameObject>>();
                var root = MakeTree(src, null, map, pairs);
                foreach (var p in pairs)
                    for (int i = 0; i < p.Key.comps.Count; i++) CopyFields(p.Key.comps[i], p.Value.comps[i], map);
                return root;
            }
            finally { EngineLoop.building--; }
        }

        static GameObject MakeTree(GameObject s, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<GameObject, GameObject>> pairs)
        {
            var d = new GameObject(s.objName) { layer = s.layer, tag = s.tag, hideFlags = s.hideFlags };
            d.selfActive = s.selfActive;
            map[s] = d;
            pairs.Add(new KeyValuePair<GameObject, GameObject>(s, d));
            var st = s.tf;
            var dt = st is RectTransform ? d.tf.ToRect() : d.tf;
            dt.localPos = st.localPos;
            dt.localRot = st.localRot;
            dt.localScl = st.localScl;
            map[st] = dt;
            if (parent != null) { dt.parentTf = parent; parent.children.Add(dt); }
            foreach (var c in s.comps)
            {
                if (c is Transform) continue;
                var nc = (Component)Serial.New(c.GetType());
                nc.go = d;
                d.comps.Add(nc);
                map[c] = nc;
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
            }
            foreach (var child in st.children) MakeTree(child.go, dt, map, pairs);
            return d;
        }

        static Object CloneAsset(Object original)
        {
            var n = (Object)Serial.New(original.GetType());
            CopyFields(original, n, new Dictionary<Object, Object> { [original] = n });
            n.objName = original.objName + "(Clone)";
            n.hideFlags = original.hideFlags;
            if (n is ScriptableObject so) EngineLoop.WakeAsset(so);
            return n;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Serial.Fields(src.GetType(), true))
            {
                var v = CopyValue(f.GetValue(src), map, 0);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > 10) return Skip;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), map, depth + 1); na.SetValue(e == Skip ? a.GetValue(i) : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = CopyValue(e, map, depth + 1); nl.Add(c == Skip ? e : c); }
                return nl;
            }
            if (v is IDictionary d && t.Assembly == typeof(Object).Assembly)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) { var c = CopyValue(e.Value, map, depth + 1); nd[e.Key] = c == Skip ? e.Value : c; }
                return nd;
            }
            if (!Serial.TypeOk(t) || t.IsValueType && t.Assembly == typeof(Object).Assembly) return t.IsValueType ? v : Skip;
            var n = Serial.New(t);
            foreach (var f in Serial.Fields(t, true))
            {
                var fv = CopyValue(f.GetValue(v), map, depth + 1);
                if (fv != Skip) f.SetValue(n, fv);
            }
            return n;
        }
    }
}
