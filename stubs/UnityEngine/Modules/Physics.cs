// Stand-in for Unity: physics components and queries computed from colliders' world positions and sizes (no simulation).
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>
    /// Members are numbered in order here, but in Unity Acceleration is 5, Impulse 1 and
    /// VelocityChange 2, so stored numbers map differently.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    /// <summary>
    /// In Unity FreezeRotationX is 16 and FreezeRotationZ is 64, so numeric masks taken from Unity
    /// mean other flags here.
    /// </summary>
    [Flags] public enum RigidbodyConstraints { None = 0, FreezeRotationX = 1, FreezeRotationZ = 2 }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        [SerializeField] int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };
        /// <summary>
        /// Only these built-in names are known, so a layer named in the project settings gives -1
        /// here, where Unity gives its index.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
    }

    public class PhysicMaterial : Object { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public Vector3 centerOfMass;
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Velocity changes at once here, by one fixed step's worth for Force and Acceleration,
        /// while Unity gathers forces and applies them at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        // Only the linear part: no inertia tensor is kept.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = transform.TransformPoint(centerOfMass) - from;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 0f ? d / dist : Vector3.up) * (explosionForce * scale), mode);
        }

        // Each fixed step, one rigidbody has the stand-in tell the colliders' overlaps (Physics.TellContacts).
        void FixedUpdate() => Physics.TellContacts(this);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;

        // Closest point of the collider's solid shape to p in world space; false when the collider has no shape here.
        internal virtual bool Closest(Vector3 p, out Vector3 closest) { closest = p; return false; }

        protected float MaxScale { get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Closest(Vector3 p, out Vector3 closest)
        {
            closest = ClosestOnSphere(transform.TransformPoint(center), radius * MaxScale, p);
            return true;
        }

        internal static Vector3 ClosestOnSphere(Vector3 c, float r, Vector3 p)
        {
            Vector3 d = p - c;
            float m = d.magnitude;
            return m <= r ? p : c + d * (r / m);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Closest(Vector3 p, out Vector3 closest)
        {
            Quaternion rot = transform.rotation;
            Vector3 c = transform.TransformPoint(center);
            Vector3 half = Vector3.Scale(size * 0.5f, transform.lossyScale);
            Vector3 local = Quaternion.Inverse(rot) * (p - c);
            for (int i = 0; i < 3; i++) { float h = Mathf.Abs(half[i]); local[i] = Mathf.Clamp(local[i], -h, h); }
            closest = c + rot * local;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override bool Closest(Vector3 p, out Vector3 closest)
        {
            Vector3 axis = Vector3.zero;
            axis[direction] = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 a = transform.TransformPoint(center - axis), b = transform.TransformPoint(center + axis);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            // The radius scales by the largest of all three scale axes, while Unity uses the
            // larger of the two axes across the capsule.
            closest = SphereCollider.ClosestOnSphere(a + ab * t, radius * MaxScale, p);
            return true;
        }
    }

    /// <summary>
    /// With no Closest override it never joins contacts or sphere casts here, while in Unity it
    /// collides using its mesh.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    /// <summary>
    /// Also shapeless here, so contacts and casts skip it, while in Unity it is a capsule.
    /// </summary>
    public class CharacterController : Collider { }

    public class Collision
    {
        public Collider collider;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                yield return c;
            }
        }

        static Rigidbody contactStepper;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Overlapping pairs with a rigidbody on either side get OnTriggerEnter/Stay/Exit when either is a trigger, else OnCollisionEnter
        // when either body is not kinematic. Nothing is moved or pushed apart. A pair left because a collider was destroyed gets no exit.
        internal static void TellContacts(Rigidbody caller)
        {
            if (contactStepper == null || !contactStepper.gameObject.activeInHierarchy) contactStepper = caller;
            if (contactStepper != caller) return;
            var all = new List<Collider>();
            // No layer check is made, so pairs that Unity's layer collision matrix keeps apart
            // still get messages here.
            foreach (Collider c in Object.FindObjectsOfType<Collider>()) if (c.enabled && c.Closest(c.transform.position, out _)) all.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = a.GetComponentInParent<Rigidbody>(), rb = b.GetComponentInParent<Rigidbody>();
                    if (ra == rb || a.gameObject == b.gameObject) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (!Overlap(a, b)) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(key);
                    // Collision pairs get no OnCollisionStay or OnCollisionExit here, both of
                    // which Unity sends.
                    if (trigger) Tell(a, b, touching.Contains(key) ? "OnTriggerStay" : "OnTriggerEnter");
                    else if (!touching.Contains(key)) Tell(a, b, "OnCollisionEnter");
                }
            foreach (var pair in touching)
                if (!now.Contains(pair) && Object.Alive(pair.Item1) && Object.Alive(pair.Item2) && (pair.Item1.isTrigger || pair.Item2.isTrigger))
                    Tell(pair.Item1, pair.Item2, "OnTriggerExit");
            touching = now;
        }

        // Alternating closest points between the two convex shapes: they overlap when the points meet.
        static bool Overlap(Collider a, Collider b)
        {
            a.Closest(b.transform.position, out Vector3 p);
            Vector3 q = p;
            for (int i = 0; i < 32; i++)
            {
                b.Closest(p, out q);
                if ((q - p).sqrMagnitude <= 1e-8f) return true;
                a.Closest(q, out Vector3 next);
                if ((next - p).sqrMagnitude <= 1e-10f) break;
                p = next;
            }
            return (q - p).magnitude <= 1e-3f;
        }

        static void Tell(Collider a, Collider b, string message)
        {
            Tell(a, message, b);
            Tell(b, message, a);
        }

        // To the collider's object and, for a compound body, the rigidbody's object; Collision messages carry the other collider.
        static void Tell(Collider self, string message, Collider other)
        {
            object arg = message == "OnCollisionEnter" ? new Collision { collider = other } : (object)other;
            Rigidbody body = self.GetComponentInParent<Rigidbody>();
            foreach (GameObject go in body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject })
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) EngineLoop.Send(mb, message, arg);
        }

        // Sweeps a sphere by sphere tracing against each collider's shape; colliders the sphere overlaps at the start are not hit.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (!c.Closest(origin, out Vector3 q) || (q - origin).magnitude - radius <= 0f) continue;
                float t = 0f;
                for (int i = 0; i < 64 && t <= maxDistance && (!found || t < hitInfo.distance); i++)
                {
                    Vector3 p = origin + dir * t;
                    c.Closest(p, out q);
                    float gap = (q - p).magnitude - radius;
                    if (gap <= 1e-4f)
                    {
                        found = true;
                        Vector3 n = p - q;
                        hitInfo = new RaycastHit { point = q, normal = n.sqrMagnitude > 0f ? n.normalized : -dir, distance = t, collider = c };
                        break;
                    }
                    t += gap;
                }
            }
            return found;
        }
    }
}
