using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Base MonoBehaviour of the framework. Updated by the BritetoBehaviourManager through UpdateScript/FixedUpdateScript
    /// once registered with it, and paused by it for each pause reason.
    /// </summary>
    public class BritetoBehaviour : MonoBehaviour
    {
        protected Transform myTransform;
        protected int pauseCount;

        protected virtual void Awake()
        {
            myTransform = transform;
            pauseCount = BritetoBehaviourManager.AddBehaviour(this);
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
            BritetoBehaviourManager.RemoveBehaviour(this);
        }

        public virtual void UpdateScript()
        {
        }

        public virtual void FixedUpdateScript()
        {
        }

        public virtual bool IsPaused()
        {
            return pauseCount > 0;
        }

        public virtual void SetPaused(bool isPause, int pauseType)
        {
            pauseCount = Mathf.Max(0, pauseCount + (isPause ? 1 : -1));
        }
    }
}
