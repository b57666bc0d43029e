/*
 * Drives an actor's movement by combining the outputs of NavController components found under it.
 * NavTarget holds the goal and its validity and cleared flags. ActorNavigationProperties holds
 * movement settings and marks itself dirty on every set. Each UpdateNavigation call first pushes
 * dirty settings to every controller. It then runs the enabled controllers in UpdateOrder, passing
 * each the velocity built up so far, and merges velocity and facing outputs by blending or
 * replacing. Facing queries and setters go to the first NavControllerFacing in the sorted list and
 * do nothing when there is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary.Navigation
{
    /// <summary>
    /// ActorNavigation passes this struct to controllers by value, so a controller that changes its
    /// copy does not change the actor's stored target.
    /// </summary>
    public struct NavTarget
    {
        public bool IsValid => isValid;

        /// <summary>
        /// After Clear this stays true until ActorNavigation.UpdateNavigation resets it, so the
        /// controllers in the next update each see the clear once.
        /// </summary>
        public bool WasCleared
        {
            get => wasCleared;
            set => wasCleared = value;
        }

        public Vector3 position;
        public Quaternion rotation;
        public float radius;
        /// <summary>
        /// A default NavTarget has isValid false, so it stays invalid until SetPosition or
        /// SetTransform is called.
        /// </summary>
        private bool isValid;
        private bool wasCleared;

        public void SetPosition(Vector3 newPosition)
        {
            position = newPosition;
            isValid = true;
        }

        public void SetPosition(Transform tfm)
        {
            position = tfm.position;
            isValid = true;
        }

        /// <summary>
        /// Unlike SetPosition(Transform), this also copies rotation; both read the transform once
        /// and do not follow it afterwards.
        /// </summary>
        public void SetTransform(Transform tfm)
        {
            position = tfm.position;
            rotation = tfm.rotation;
            isValid = true;
        }

        /// <summary>
        /// Position, rotation and radius are kept; only the flags change.
        /// </summary>
        public void Clear()
        {
            isValid = false;
            wasCleared = true;
        }
    }

    /// <summary>
    /// Setting any property marks the set dirty, even when the value is unchanged, so the whole set
    /// is sent to every controller on the next update.
    /// </summary>
    public class ActorNavigationProperties
    {
        private float maxSpeed = 1.0f;
        public float MaxSpeed
        {
            get => maxSpeed;
            set
            {
                maxSpeed = value;
                isDirty = true;
            }
        }

        private float maxAcceleration = 100.0f;
        public float MaxAcceleration
        {
            get => maxAcceleration;
            set
            {
                maxAcceleration = value;
                isDirty = true;
            }
        }

        private float height = 2.0f;
        public float Height
        {
            get => height;
            set
            {
                height = value;
                isDirty = true;
            }
        }

        private float radius = 0.5f;
        public float Radius
        {
            get => radius;
            set
            {
                radius = value;
                isDirty = true;
            }
        }

        private Vector3 centerOffset = Vector3.zero;
        public Vector3 CenterOffset
        {
            get => centerOffset;
            set
            {
                centerOffset = value;
                isDirty = true;
            }
        }
        
        /// <summary>
        /// Starts true so the first UpdateNavigation sends the defaults to the controllers.
        /// </summary>
        private bool isDirty = true;

        /// <summary>
        /// int.MaxValue sets every bit except the sign bit.
        /// </summary>
        private int graphMask = int.MaxValue; 
        public int GraphMask
        {
            get => graphMask;
            set
            {
                graphMask = value;
                IsDirty = true;
            }
        }
        public bool IsDirty
        {
            get => isDirty;
            set { isDirty = value; }
        }
    }

    public class ActorNavigation : BritetoBehaviour
    {
        ActorNavigationProperties actorNavProperties = new ActorNavigationProperties();
        protected List<NavController> controllerList = new List<NavController>();
        protected NavTarget navTarget;
        protected Vector3 lastCalculatedVelocity = new Vector3();
        protected Vector3 lastCalculatedFacing = new Vector3();

        public Vector3 CalculatedVelocity
        {
            get { return (lastCalculatedVelocity); }
        }

        public Vector3 CalculatedFacing
        {
            get { return (lastCalculatedFacing); }
        }
        public ActorNavigationProperties ActorNavigationProperties
        {
            get { return actorNavProperties; }    
        }

        public bool HasValidNavTarget
        {
            get { return (navTarget.IsValid); }
        }

        /// <summary>
        /// Only NavController components present on this object or its active children at Awake are
        /// collected; controllers added later are not picked up.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            controllerList.Clear();

            NavController[] childControllers = GetComponentsInChildren<NavController>();

            for (int i = 0; i < childControllers.Length; ++i)
            {
                controllerList.Add(childControllers[i]);
            }

            // Order matters: each controller receives the velocity accumulated by the controllers
            // before it, and a Replace result throws that away.
            SortControllerList();
        }

        /// <summary>
        /// Hands the same transform to each collected controller, in sorted order.
        /// </summary>
        public void SetNavControllerTransform(Transform transform)
        {
            var numControllers = controllerList.Count;
            
            for (int index = 0; index < numControllers; ++index)
            {
                controllerList[index].SetNavControllerTransform(transform);
            }
        }

        public void SetNavTarget(Vector3 position)
        {
            navTarget.SetPosition(position);
        }

        public void SetNavTarget(Transform tfm)
        {
            navTarget.SetPosition(tfm);
        }

        /// <summary>
        /// SetPosition marks the target valid; rotation and radius are written directly.
        /// </summary>
        public void SetNavTarget(Vector3 position, Quaternion rotation, float radius)
        {
            navTarget.SetPosition(position);
            navTarget.rotation = rotation;
            navTarget.radius = radius;
        }
        public void ClearNavTarget()
        {
            navTarget.Clear();
        }

        /// <summary>
        /// Uses the target position even when the target is invalid or cleared.
        /// </summary>
        public float GetDistanceToNavTarget2D()
        {
            return (Mathf.Sqrt((navTarget.position - transform.position).MagnitudeSqrXZ()));
        }

        /// <summary>
        /// Returns Velocity when no facing controller is present.
        /// </summary>
        public FacingMode GetFacingMode()
        {
            // get the control for orientation mode
            NavControllerFacing c = GetNavigationController<NavControllerFacing>();
            if (c)
                return (c.FacingMode);

            // default mode
            return (FacingMode.Velocity);
        }

        public void SetFacingMode(FacingMode mode)
        {
            // find the control that sets the facing direction
            NavControllerFacing c = GetNavigationController<NavControllerFacing>();
            if (c)
            {
                c.SetFacingMode(mode);
            }
        }

        public void SetFacingTargetTransform(Transform targetTransform)
        {
            // get the control for orientation mode
            NavControllerFacing c = GetNavigationController<NavControllerFacing>();
            if (c)
            {
                c.SetFacingTargetTransform(targetTransform);
            }
        }

        public void SetFacingTargetPosition(Vector3 targetPosition)
        {
            // get the control for orientation mode
            NavControllerFacing c = GetNavigationController<NavControllerFacing>();
            if (c)
            {
                c.SetFacingTargetPosition(targetPosition);
            }
        }

        public void SetFacingTargetDir(Vector3 targetDir)
        {
            // get the control for orientation mode
            NavControllerFacing c = GetNavigationController<NavControllerFacing>();
            if (c)
            {
                c.SetFacingTargetDir(targetDir);
            }
        }

        /// <summary>
        /// With no facing controller this returns true, so a caller waiting to face a direction is
        /// never blocked.
        /// </summary>
        public bool IsFacingDirection(float threshold = 0.999f)
        {
            // get the controller for setting rotation
            NavControllerFacing c = GetNavigationController<NavControllerFacing>();

            // if there is no controller, just say we're good
            if (!c)
                return (true);

            // see if we're facing the direction we want to be
            return (c.IsFacingDirection(threshold));
        }

        /// <summary>
        /// Returns the merged velocity and also caches it and the merged facing for
        /// CalculatedVelocity and CalculatedFacing.
        /// </summary>
        public virtual Vector3 UpdateNavigation(Transform currentTransform)
        {
            if (actorNavProperties.IsDirty)
            {
                UpdateActorNavigationProperties();
            }
            
            Vector3 calculatedVelocity = Vector3.zero;
            Vector3 nextCalculatedVelocity = Vector3.zero;

            Vector3 calculatedFacing = Vector3.zero;
            
            for (var i = 0; i < controllerList.Count; i++)
            {
                NavController controller = controllerList[i];

                // Disabled controllers are skipped entirely and do not see the target or the
                // cleared flag in this update.
                if (!controller.enabled)
                    continue;

                // Output types other than Velocity and FacingDir contribute nothing.
                switch (controller.GetOutputType())
                {
                    // add the results to the velocity
                    case NavController.OutputType.Velocity:

                        // get the next velocity calculation from the nav controller
                        if (controller.UpdateNavController(navTarget, calculatedVelocity, out nextCalculatedVelocity))
                        {
                            // do an operation w/ the calculated velocity
                            switch (controller.GetOutputMode())
                            {
                                // For example, with (1,0,0) accumulated and a result of (0,0,2) at
                                // weight 0.5, the total becomes (1,0,1).
                                case NavController.OutputMode.Blend:

                                    // the next velocity calulcation is added to the blend w/ its blend weight factored in
                                    calculatedVelocity += (nextCalculatedVelocity * controller.BlendWeight);
                                    break;

                                // Earlier results are discarded, but Blend controllers later in
                                // the list still add on top.
                                case NavController.OutputMode.Replace:

                                    // the next velocity calculation completely replaces the blended calculations
                                    calculatedVelocity = nextCalculatedVelocity;
                                    break;
                            }
                        }
                        break;

                    // set the desired facing direction
                    case NavController.OutputType.FacingDir:

                        // get the next facing calculation from the nav controller
                        if (controller.UpdateNavController(navTarget, calculatedVelocity, out nextCalculatedVelocity))
                        {
                            // do an operation w/ the calculated velocity
                            switch (controller.GetOutputMode())
                            {
                                // A facing controller receives the velocity accumulated so far, so
                                // it sees only velocity controllers sorted before it.
                                case NavController.OutputMode.Blend:

                                    // blend between the directions
                                    calculatedFacing += (nextCalculatedVelocity * controller.BlendWeight);
                                    // The total is renormalized after each add. For example,
                                    // (1,0,0) plus (0,0,1) at weight 1 gives (0.707,0,0.707).
                                    // Unity's Normalize yields zero when the sum is near zero.
                                    calculatedFacing.Normalize();
                                    break;

                                case NavController.OutputMode.Replace:

                                    // replace the calculated directions
                                    calculatedFacing = nextCalculatedVelocity;
                                    break;
                            }
                        }
                        break;
                }
            }

            // This is reset only after every controller has run, so all of them see the same flag
            // value in this update.
            navTarget.WasCleared = false;
            
            // If no controller returns true, both cached values are zero.
            lastCalculatedVelocity = calculatedVelocity;
            lastCalculatedFacing = calculatedFacing;
            return (lastCalculatedVelocity);
        }

        public Vector3 GetLastCalculatedVelocity()
        {
            return (lastCalculatedVelocity);
        }

        /// <summary>
        /// Returns the first match in UpdateOrder; `is T` also matches subclasses of T. Returns
        /// null when there is none.
        /// </summary>
        public T GetNavigationController<T>() where T : NavController
        {
            for (int i = 0; i < controllerList.Count; ++i)
            {
                if (controllerList[i] is T)
                {
                    return (T)controllerList[i];
                }
            }

            return null;
        }

        protected void UpdateActorNavigationProperties()
        {
            foreach (var controller in controllerList)
            {
                controller.UpdateActorNavigationProperties(actorNavProperties);
            }
            
            // Cleared only after every controller has received the properties.
            actorNavProperties.IsDirty = false;
        }

        /// <summary>
        /// List.Sort is not stable, so controllers with equal UpdateOrder can run in either order.
        /// </summary>
        protected void SortControllerList()
        {
            if( controllerList.Count > 1 )
            {
                // sort the list by its update order
                controllerList.Sort(delegate (NavController x, NavController y)
                {
                    return (x.UpdateOrder.CompareTo(y.UpdateOrder));
                });
            }
        }
    }
}
