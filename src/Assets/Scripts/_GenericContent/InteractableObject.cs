using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace Briteto.ContentLibrary {
    //================================================================================================
    //This is the main Briteto interactable object, that allows objects to be interacted with in game
    //  It can be added as a component in any gameobject to allow it to be interacted with
    //  
    public class InteractableObject : BritetoBehaviour {

        public enum ColliderType {
            Sphere,
            Box,
            Capsule,
        }
        [SerializeField]
        [FormerlySerializedAs("myColliderType")]
        protected ColliderType colliderType = ColliderType.Box;
        [SerializeField]
        protected bool waitForInteraction = true;
        public bool ShouldWaitForInteraction { get { return waitForInteraction; } }


        public UnityEvent OnShowUsePrompt;
        public UnityEvent OnUse;
        public UnityEvent OnHideUsePrompt;


        protected Collider collider;

        public bool hasOneUse = false;

        [HideInInspector]
        public BritetoActor actor;

        protected override void Awake() {
			base.Awake ();

            switch(colliderType) {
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
                default:
                    //No collider type
                    break;
            }
        }

        public virtual void SetActor(BritetoActor newActor) {
            if(newActor != null) {
                actor = newActor;
            } else {
                Debug.LogError("Actor for: " + gameObject.name + " could not set actor");
            }
        }

        //What happens when an object shows the use prompt
        public virtual void ShowUsePrompt() {
            OnShowUsePrompt.Invoke();

        }

        //What happens when an object hides the use prompt
        public virtual void HideUsePrompt() {
            OnHideUsePrompt.Invoke();
        }

        //What happens when an object prompts the user to use it
        public virtual void UsePrompt() {

        }

        //What happens when an object is used
        public virtual void Use(BritetoActor overlappingActor) {
            if(actor != null) {
                 actor.OnInteractableUsed(this, overlappingActor);
            }
            OnUse.Invoke();
        }
    }
}
