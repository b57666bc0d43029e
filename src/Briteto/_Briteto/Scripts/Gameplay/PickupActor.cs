/*
 * Ties a pickup's brain, body and interactable together: Start finds the PickupBrain, the
 * PickupBody and the InteractableObject under the body, and registers this actor with that object.
 * A use of the object sets the brain's HasInteracted flag, and that flag drives the brain's goal
 * states.
 */
namespace Briteto.ContentLibrary
{
    public class PickupActor : BritetoActor
    {
        protected PickupBrain brain;
        protected PickupBody body;
        protected InteractableObject interactableObject;

        protected virtual void Start()
        {
            brain = GetActorBrain<PickupBrain>();
            body = GetActorBody<PickupBody>();
            interactableObject = body.GetComponentInChildren<InteractableObject>();

            interactableObject.SetActor(this);
        }

        /// <summary>
        /// Called when user press the button to interact
        /// </summary>
        /// <param name="interactableObject"></param>
        /// <param name="overlappingActor"></param>
        public override void OnInteractableUsed(InteractableObject interactableObject, BritetoActor overlappingActor)
        {
            base.OnInteractableUsed(interactableObject, overlappingActor);

            if (interactableObject.hasOneUse == true)
            {
                // A deactivated object is no longer active in the hierarchy, so every
                // InteractableUser drops it from its list on that user's next update.
                interactableObject.gameObject.SetActive(false);
            }

            // Update the prompt image when used
            interactableObject.UsePrompt();

            brain.HasInteracted = true;
        }
    }
}
