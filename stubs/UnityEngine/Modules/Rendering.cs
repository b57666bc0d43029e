// Stand-in for Unity: cameras with real projection math, renderers and particle systems that keep their values, culling groups.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32, Depth }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        // Where Unity culls for this camera's render: its culling groups tell their changes.
        void LateUpdate() => CullingGroup.Evaluate(this);

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// Always the full screen size in this stub; Unity's pixelWidth and pixelHeight follow the
        /// camera's viewport rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // Half the view's height at a depth along the camera's forward axis.
        internal float HalfHeight(float depth) => orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(l.z);
            return new Vector3(0.5f + l.x / (2f * h * aspect), 0.5f + l.y / (2f * h), l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 l = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // From the near plane, through the screen point.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 v = ScreenToViewportPoint(pos);
            v.z = nearClipPlane;
            Vector3 origin = ViewportToWorldPoint(v);
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material[] materialList = new Material[0];

        public Material[] sharedMaterials { get => (Material[])materialList.Clone(); set => materialList = value != null ? (Material[])value.Clone() : new Material[0]; }
        public Material sharedMaterial
        {
            get => materialList.Length > 0 ? materialList[0] : null;
            set { if (materialList.Length == 0) materialList = new Material[1]; materialList[0] = value; }
        }
        /// <summary>
        /// Unlike Unity, whose material getter gives this renderer its own instantiated copy, the
        /// stub returns the shared material itself, so changes to it reach every renderer using it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        [NonSerialized] Dictionary<int, float> weights;
        public void SetBlendShapeWeight(int index, float value) => (weights ??= new Dictionary<int, float>())[index] = value;
        public float GetBlendShapeWeight(int index) => weights != null && weights.TryGetValue(index, out float w) ? w : 0f;
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Empty in this stub, where no trail points are kept; Unity's Clear removes all points of
        /// the trail.
        /// </summary>
        public void Clear() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The stub returns sharedMesh itself; Unity's mesh getter duplicates the shared mesh on
        /// first access, so edits stay on this filter.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    // Particles are not simulated: a system is alive while playing, and for its particles' lifetime after emitting or stopping.
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem system;
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }

        [SerializeField] bool playOnAwake = true;
        [SerializeField] bool loop = true;
        [SerializeField] float startLifetime = 5f;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float aliveUntil;

        public MainModule main => new MainModule { system = this };
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = true; p.paused = false; } }
        public void Pause(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.paused = p.playing; }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.aliveUntil = 0f;
                else if (p.playing) p.aliveUntil = Time.time + p.startLifetime;
                p.playing = p.paused = false;
            }
        }

        public void Clear(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.aliveUntil = 0f; }
        public void Emit(int count) { if (count > 0) aliveUntil = Time.time + startLifetime; }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem p in Systems(withChildren)) if (p.playing || Time.time < p.aliveUntil) return true;
            return false;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null in this stub: any name gives a new Shader of that name, while Unity's Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing in this stub; Unity's DrawMesh queues the mesh for rendering.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public bool wasVisible { get; internal set; }
        public int currentDistance { get; internal set; }
        public int previousDistance { get; internal set; }
    }

    // Answers queries from the spheres' values when asked; each frame its target camera has it raise onStateChanged for the counted
    // spheres whose band or visibility changed since the last frame (a newly counted sphere's first state raises nothing).
    public class CullingGroup : IDisposable
    {
        static readonly List<CullingGroup> groups = new List<CullingGroup>();
        public delegate void StateChanged(CullingGroupEvent sphere);
        public StateChanged onStateChanged;
        public Camera targetCamera;
        BoundingSphere[] spheres;
        float[] distances;
        Transform reference;
        int count, known;
        int[] bands = new int[0];
        bool[] seen = new bool[0];

        public CullingGroup() { groups.Add(this); }

        public void SetBoundingSpheres(BoundingSphere[] array) => spheres = array;
        public void SetBoundingSphereCount(int count) { this.count = count; known = Math.Min(known, count); }
        public void SetBoundingDistances(float[] distances) => this.distances = distances;
        public void SetDistanceReferencePoint(Transform point) => reference = point;
        public void Dispose() { groups.Remove(this); spheres = null; distances = null; reference = null; targetCamera = null; onStateChanged = null; }

        internal static void Evaluate(Camera camera)
        {
            foreach (CullingGroup g in groups.ToArray()) if (g.targetCamera == camera && g.spheres != null) g.Evaluate();
        }

        void Evaluate()
        {
            int n = Math.Min(count, spheres.Length);
            if (bands.Length < n) { Array.Resize(ref bands, n); Array.Resize(ref seen, n); }
            for (int i = 0; i < n && spheres != null; i++)
            {
                int band = GetDistance(i);
                bool visible = IsVisible(i);
                if (i >= known || (band == bands[i] && visible == seen[i])) { bands[i] = band; seen[i] = visible; continue; }
                var e = new CullingGroupEvent { index = i, currentDistance = band, previousDistance = bands[i], isVisible = visible, wasVisible = seen[i] };
                bands[i] = band; seen[i] = visible;
                onStateChanged?.Invoke(e);
            }
            known = n;
        }

        // The index of the first band whose distance the sphere's surface is nearer than; the band count when beyond them all.
        public int GetDistance(int index)
        {
            if (reference == null || distances == null) return 0;
            BoundingSphere s = spheres[index];
            float d = Mathf.Max(0f, Vector3.Distance(s.position, reference.position) - s.radius);
            for (int i = 0; i < distances.Length; i++) if (d < distances[i]) return i;
            return distances.Length;
        }

        public bool IsVisible(int index)
        {
            Camera cam = targetCamera;
            if (cam == null) return false;
            BoundingSphere s = spheres[index];
            Vector3 v = cam.WorldToViewportPoint(s.position);
            if (v.z + s.radius < cam.nearClipPlane || v.z - s.radius > cam.farClipPlane) return false;
            if (v.z <= s.radius) return true;
            // Unity tests spheres against the camera's frustum planes; this stub instead widens
            // the viewport square by the radius in viewport units, so radius 1 at half-height 2
            // gives a margin of 0.25 in y.
            float my = s.radius / (2f * cam.HalfHeight(v.z)), mx = my / cam.aspect;
            return v.x > -mx && v.x < 1f + mx && v.y > -my && v.y < 1f + my;
        }
    }
}
