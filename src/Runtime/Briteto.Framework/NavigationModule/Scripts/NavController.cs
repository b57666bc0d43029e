/*
 * Base class for navigation controllers. Each one is given a navigation transform and may receive
 * actor navigation properties. On update it returns either a velocity or a facing direction, plus
 * a flag. Inspector fields expose its output mode, update order and blend weight.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.Navigation
{
    public abstract class NavController : BritetoBehaviour
    {
        public enum OutputMode { Blend, Replace }
        public enum OutputType { Velocity, FacingDir }

        [SerializeField]
        private OutputMode outputMode;
        
        /// <summary>
        /// This field is not serialized, so derived classes must assign it. The facing controller
        /// sets FacingDir in its Awake. If left unset, it stays Velocity, the enum's first value.
        /// </summary>
        protected OutputType outputType;
        
        [SerializeField]
        private int updateOrder;
        public int UpdateOrder
        {
            get { return (updateOrder); }
        }
        public OutputMode GetOutputMode()
        {
            return (outputMode);
        }
        
        public OutputType GetOutputType()
        {
            return (outputType);
        }

        [SerializeField]
        private float blendWeight = 1.0f;
        public float BlendWeight
        {
            get { return (blendWeight);  }
            set { blendWeight = value; }
        }

        protected Transform tfmNav;

        public virtual void SetNavControllerTransform( Transform newTFMNav )
        {
            tfmNav = newTFMNav;
        }
        
        public virtual void UpdateActorNavigationProperties(ActorNavigationProperties actorNavProperties)
        {
        }

        /// <summary>
        /// The base version outputs a zero vector and returns false. Overrides fill
        /// calculatedVelocity and return true. The facing controller, in its Velocity mode, reads
        /// cumulativeVelocity as the travel direction.
        /// </summary>
        public virtual bool UpdateNavController(NavTarget newNavTarget, Vector3 cumulativeVelocity, out Vector3 calculatedVelocity)
        {
            calculatedVelocity = Vector3.zero;
            return (false);
        }
    }
}
