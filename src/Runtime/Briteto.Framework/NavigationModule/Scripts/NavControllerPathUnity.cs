using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Briteto.ContentLibrary.Navigation
{
    /// <summary>
    /// Steers toward the next NavMesh path corner, or straight at the target when no usable path
    /// exists. Output is a direction, not scaled by speed.
    /// </summary>
    public class NavControllerPathUnity : NavController
    {
        private NavTarget navTarget;
        private NavMeshAgent navMeshAgent;
        private NavMeshPath navMeshPath;

        private NavMeshAgent NavMeshAgent
        {
            get => navMeshAgent;
            set => navMeshAgent = value;
        }

        private NavMeshPath NavMeshPath => navMeshPath;

        protected virtual void Start()
        {
            navMeshPath = new NavMeshPath();

            if (navMeshAgent == null)
            {
                // Needs a parent transform. The agent is looked up among the parent's children, so
                // a sibling's agent is found.
                NavMeshAgent = transform.parent.gameObject.GetComponentInChildren<NavMeshAgent>();
            }

            // Make sure the NavMesh agent is warped into position if it
            // is available.
            if ((tfmNav != null) && (navMeshAgent != null))
            {
                // Warp puts the agent at the nav transform without moving it across the mesh.
                navMeshAgent.Warp(tfmNav.position);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
        
        public override void UpdateActorNavigationProperties( ActorNavigationProperties actorNavProperties )
        {
        }

        public override bool UpdateNavController(NavTarget newNavTarget, Vector3 cumulativeVelocity, out Vector3 calculatedVelocity)
        {
            // set the cached off value
            navTarget = newNavTarget;

            // if there is no target there is nothing to do
            if (!navTarget.IsValid || navTarget.WasCleared || tfmNav == null)
            {
                calculatedVelocity = Vector3.zero;
                return (false);
            }

            // calculate the nav mesh path to the target if the agent is available
            if ((navMeshAgent != null) && !NavMesh.CalculatePath(tfmNav.position, navTarget.position, navMeshAgent.areaMask, navMeshPath))
            {
                // Emptying the corners forces the direct-path branch below.
                navMeshPath.ClearCorners();
            }

            // if we dont have a nav mesh agent, create a direct path to the target
            if ((navMeshAgent == null) || (navMeshPath.status == NavMeshPathStatus.PathInvalid) || (navMeshPath.corners.Length < 2))
            {
                // get the direction from the controlled position to the target position
                Vector3 directionPosition = (navTarget.position - tfmNav.position);

                // drop off the direction
                directionPosition = directionPosition.NormalizedXZ();

                // return the velocity
                calculatedVelocity = directionPosition;
            }
            else
            {
                // corners[1] is the first waypoint after the start position.
                calculatedVelocity = (navMeshPath.corners[1] - tfmNav.position).NormalizedXZ();
            }

            // if the nav mesh agent is available, update the nav mesh agent with the new position
            if (navMeshAgent != null && navMeshAgent.autoRepath)
            {
                // The agent's destination is only updated when it repaths automatically.
                navMeshAgent.destination = navTarget.position;
            }

            // true exit by default
            return (true);
        }
        public override void SetNavControllerTransform(Transform newTFMNav)
        {
            // cache off if we changed objects
            bool changedObjects =
                tfmNav != newTFMNav &&
                newTFMNav != null;

            // set the variable
            base.SetNavControllerTransform(newTFMNav);

            // Make sure the NavMesh agent is warped into position if it
            // is available.
            if (changedObjects && navMeshAgent)
            {
                navMeshAgent.Warp(newTFMNav.position);
            }
        }

        public virtual void UpdatePath()
        {
        }

        protected virtual void OnTargetReached()
        {
        }

        protected  Vector3 ClampToNavmesh(Vector3 position)
        {
            var hit = new NavMeshHit();
            
            var tolerance = 10.0f;
            // -1 sets every bit, so all NavMesh areas are accepted. With no mesh within 10 units
            // the input is returned unchanged.
            var areaMask = -1;
             if( NavMesh.SamplePosition(position, out hit, tolerance, areaMask))
             {
                 position = hit.position;
             }
             return position;
        }

        /// <summary>
        /// Byte channel values scaled into the 0 to 1 range Color expects.
        /// </summary>
        protected static readonly Color GizmoColorPath = new Color(8.0f / 255, 78.0f / 255, 194.0f / 255);

        protected void OnDrawGizmos()
        {
        }
        

        protected virtual IEnumerator TraverseSpecial()
        {
            yield break;
        }
    }

}
