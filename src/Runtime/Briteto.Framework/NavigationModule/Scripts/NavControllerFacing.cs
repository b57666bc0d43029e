using UnityEngine;

namespace Briteto.ContentLibrary.Navigation
{
    public class NavControllerFacing : NavController
    {
        public FacingMode FacingMode
        {
            get { return (currentMode); }
        }
        
        protected FacingMode defaultMode;
        protected FacingMode currentMode;

        protected Transform targetTransform;
        protected Vector3 targetPosition;
        protected Vector3 targetDir;

        protected Vector3 desiredFacingDirection;

        protected bool resetToDefaultOnFacing;

        protected bool isDirty;

        protected override void Awake()
        {
            base.Awake();
            outputType = OutputType.FacingDir;
        }

        // set the current mode that the desired facing direction be calculated off of
        public void SetFacingMode(FacingMode mode, bool newResetToDefaultOnFacing = false)
        {
            currentMode = mode;
            resetToDefaultOnFacing = newResetToDefaultOnFacing;
            isDirty = true;
        }

        public void SetFacingTargetTransform(Transform t)
        {
            targetTransform = t;
            isDirty = true;
        }

        public void SetFacingTargetPosition(Vector3 newTargetPosition)
        {
            targetPosition = newTargetPosition;
            isDirty = true;
        }

        public void SetFacingTargetDir(Vector3 newTargetDir)
        {
            targetDir = newTargetDir;
            isDirty = true;
        }

        public bool IsFacingDirection(float threshold = 0.999f)
        {
            if (isDirty == true)
            {
                // if its dirty and in velocity mode the direction is not known yet
                if (currentMode == FacingMode.Velocity)
                    return (false);

                // recalculate the desired direction
                UpdateDesiredFacingDirection(Vector3.zero);
            }

            if (Vector3.Dot(tfmNav.forward, desiredFacingDirection) > threshold)
            {
                return (true);
            }

            return (false);
        }

        public override bool UpdateNavController(NavTarget newNavTarget, Vector3 cumulativeVelocity, out Vector3 calculatedVelocity)
        {
            UpdateDesiredFacingDirection(cumulativeVelocity);

            // just send it out right back... even if it hasnt changed!
            calculatedVelocity = desiredFacingDirection;
            return (true);
        }

        protected void UpdateDesiredFacingDirection(Vector3 velocity)
        {
            Vector3 vecDesiredFacingDirection = Vector3.zero;

            switch (currentMode)
            {
                // set the orientation based off of the forward velocity direction
                case FacingMode.Velocity:

                    // capture the forward
                    vecDesiredFacingDirection = velocity;

                    // drop it to the plane
                    vecDesiredFacingDirection.y = 0.0f;

                    // if we are stalled just get the forward direction
                    if (vecDesiredFacingDirection.sqrMagnitude <= 0.001f)
                    {
                        vecDesiredFacingDirection = tfmNav.forward;
                    }
                    else
                    {
                        vecDesiredFacingDirection.Normalize();
                    }
                    break;

                // set the forward direction based off of tge transformation
                case FacingMode.Transform:

                    if (targetTransform == null)
                    {
                        vecDesiredFacingDirection = tfmNav.forward;
                    }
                    else
                    {
                        vecDesiredFacingDirection = targetTransform.position - tfmNav.position;
                        vecDesiredFacingDirection.y = 0.0f;
                        vecDesiredFacingDirection.Normalize();
                    }

                    break;

                // set the forward direction based off of the position
                case FacingMode.WorldPosition:
                    vecDesiredFacingDirection = targetPosition - tfmNav.position;
                    vecDesiredFacingDirection.y = 0.0f;
                    vecDesiredFacingDirection.Normalize();
                    break;

                // set the forward direction based off a defined direction
                case FacingMode.WorldDir:
                    vecDesiredFacingDirection = targetDir;
                    break;

                // other stuff should be set elswhere... we have nothing to do
                // but still do something so we can exit out
                case FacingMode.Manual:
                    break;
            }

            isDirty = false;

            // set the value 
            desiredFacingDirection = vecDesiredFacingDirection;
        }
    }
}
