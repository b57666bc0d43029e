// Stand-in for Unity: Animator parameters and state kept by name hash, Animation, and AnimationCurve evaluated between keyframes.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public int fullPathHash;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    // No controller or clips: parameters are kept, the current state is the one last played, nothing blends or moves.
    public class Animator : Behaviour
    {
        public float speed = 1f;
        public bool applyRootMotion;
        public bool logWarnings = true;
        [NonSerialized] Dictionary<int, object> parameters;
        [NonSerialized] AnimatorStateInfo state;

        /// <summary>
        /// Always zero here because nothing moves; Unity reports the root-motion position change of
        /// the last evaluated frame.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;

        // FNV-1a over the UTF-16 code units: stable between runs.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        Dictionary<int, object> Params => parameters ??= new Dictionary<int, object>();
        T Get<T>(int id) => Params.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => Params[StringToHash(name)] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void SetBool(string name, bool value) => Params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => Params[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public void SetTrigger(string name) => Params[StringToHash(name)] = true;
        public void SetTrigger(int id) => Params[id] = true;

        /// <summary>
        /// Always false in this stub, and the layer index is ignored; Unity returns true while the
        /// given layer blends between states.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        /// <summary>
        /// Any state name is accepted and the layer and normalized time are ignored; Unity warns
        /// when the state is not found and starts the state at the given time on the given layer.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            int dot = stateName.LastIndexOf('.');
            state.shortNameHash = StringToHash(stateName.Substring(dot + 1));
            state.fullPathHash = StringToHash(dot < 0 ? "Base Layer." + stateName : stateName);
        }

        /// <summary>
        /// An empty body: Unity's Animator.Update advances and evaluates the animator by the given
        /// time.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public class Animation : Behaviour
    {
        [NonSerialized] bool playing;
        public bool isPlaying => playing;
        /// <summary>
        /// Always returns true here; Unity returns false when there is no default clip to play.
        /// </summary>
        public bool Play() { playing = true; return playing; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] keyframes;

        public Keyframe[] keys
        {
            get => keyframes != null ? (Keyframe[])keyframes.Clone() : new Keyframe[0];
            set { keyframes = value != null ? (Keyframe[])value.Clone() : new Keyframe[0]; Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time)); }
        }

        // Clamped outside the keys; cubic Hermite between two keys from their tangents (a step where a tangent is infinite).
        public float Evaluate(float time)
        {
            Keyframe[] k = keyframes;
            if (k == null || k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
