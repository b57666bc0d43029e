using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class InteractableUser : BritetoBehaviour
    {
        public enum ColliderType
        {
            Sphere,
            Box,
            Capsule,
        }

        [SerializeField] protected ColliderType myColliderType = ColliderType.Box;
        [SerializeField] protected bool sortedList;

        public List<InteractableObject> InteractableObjectList
        {
            get { return interactableObjectList; }
        }

        public bool CanInteract
        {
            get { return interactableObjectList.Count > 0 ? true : false; }
        }

        protected List<InteractableObject> interactableObjectList;
        protected Collider collider;

        protected override void Awake()
        {
            base.Awake();

            switch (myColliderType)
            {
                case ColliderType.Sphere:
                    collider = GetComponent<SphereCollider>();
                    collider.enabled = true;
                    break;
                case ColliderType.Box:
                    collider = GetComponent<BoxCollider>();
                    collider.enabled = true;
                    break;
                case ColliderType.Capsule:
                    collider = GetComponent<CapsuleCollider>();
                    collider.enabled = true;
                    break;
            }

            interactableObjectList = new List<InteractableObject>();

            BritetoBehaviourManager.AddUpdate(this);
        }

        // Called every update. 
        public override void UpdateScript()
        {
            base.UpdateScript();

         
            RemoveInactiveOrDestroyedInteractableObjects();
        }

        // Return null if there's no InteractableObject
        public TInteractableObject GetClosestInteractableObject<TInteractableObject>()
            where TInteractableObject : InteractableObject
        {
            TInteractableObject interactableObject = null;

            if (interactableObjectList.Count > 0)
            {
                // 'as' for explicit down-cast, return null if down-cast fails
                interactableObject = interactableObjectList[0] as TInteractableObject;
            }

            return interactableObject;
        }

        // Returns the closest object that's waiting for interact
        // Return null if there's no InteractableObject that's waiting
        public TInteractableObject GetClosestWaitingInteractableObject<TInteractableObject>()
            where TInteractableObject : InteractableObject
        {
            TInteractableObject interactableObject = null;

            for (int i = 0; i < interactableObjectList.Count; ++i)
            {
                if (interactableObjectList[i].ShouldWaitForInteraction)
                {
                    // 'as' for explicit down-cast, return null if down-cast fails
                    interactableObject = interactableObjectList[i] as TInteractableObject;
                    break;
                }
            }

            return interactableObject;
        }

        // Remove on update if the object was destroy without entering an on trigger exit
        public void RemoveInactiveOrDestroyedInteractableObjects()
        {
            {
                int i, n;
                i = 0;
                n = interactableObjectList.Count;
                InteractableObject interactableObject;
                
                for (i = n - 1; i >= 0; --i)
                {
                    interactableObject = interactableObjectList[i];
                    if ((interactableObject != null && interactableObject.enabled && interactableObject.gameObject.activeInHierarchy) == false)
                    {
                        interactableObjectList.RemoveAt(i);
                    }
                }
            }
        }

        protected void AddInteractableObject(InteractableObject interactableObjectToAdd)
        {
            if (interactableObjectList.Contains(interactableObjectToAdd) == false)
            {
                interactableObjectList.Add(interactableObjectToAdd);

                if (sortedList == true)
                {
                    interactableObjectList.Sort(delegate(InteractableObject x, InteractableObject y)
                    {
                        if (x != null && y != null)
                        {
                            var distanceX = (x.transform.position - transform.position).magnitude;
                            var distanceY = (y.transform.position - transform.position).magnitude;
                            return distanceX.CompareTo(distanceY);
                        }
                        else
                        {
                            return -1;
                        }
                    });
                }
            }
        }

        public void RemoveInteractableObject(InteractableObject interactableObjectToRemove)
        {
            if (interactableObjectList.Contains(interactableObjectToRemove) == true)
            {
                interactableObjectList.Remove(interactableObjectToRemove);
            }
        }

        protected BritetoActor GetOwningActor()
        {
            BritetoActorBody britetoActorBody = GetComponentInParent<BritetoActorBody>();

            BritetoActor owningBritetoActor = null;

            if (britetoActorBody != null)
            {
                owningBritetoActor = britetoActorBody.GetComponentInParent<BritetoActor>();
            }

            return owningBritetoActor;
        }

        #region Unity Life Cycle
        // Called when something entered the trigger or when the trigger collider is initialized/ added to the scene.
        protected virtual void OnTriggerEnter(Collider other)
        {
            InteractableObject interactableObject = other.GetComponent<InteractableObject>();

            if (interactableObject != null)
            {
                if (interactableObject.ShouldWaitForInteraction == true)
                {
                    // Show pickup prompt if the user can interact with the object
                    interactableObject.ShowUsePrompt();
                }
                else
                {
                    // Interact with the object right away if the user doesn't have to wait for the object
                    interactableObject.Use(GetOwningActor());
                }

                // Always add on trigger enter for objects that wasn't deleted
                AddInteractableObject(interactableObject);
            }
        }

        // Called when something exits the trigger, or when the trigger collider is removed from the scene or disabled.
        // Remove on trigger exit
        protected virtual void OnTriggerExit(Collider other)
        {
            InteractableObject interactableObject = other.GetComponent<InteractableObject>();

            if (interactableObject != null)
            {
                interactableObject.HideUsePrompt();

                RemoveInteractableObject(interactableObject);
            }
        }
        #endregion
    }
}
