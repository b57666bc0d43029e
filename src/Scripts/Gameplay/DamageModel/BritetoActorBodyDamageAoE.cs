/*
 * Turns the damage body into an area effect. The single enter callback is silenced, and
 * overlapping actor bodies are reported through OnTriggerStay instead, on every physics step they
 * remain inside.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public class BritetoActorBodyDamageAoE : BritetoActorBodyDamage
    {
        protected override void OnTriggerEnter(Collider collider) { }

        private void OnTriggerStay(Collider collider)
        {
            GameObject overlappedGameObject = collider.gameObject;
            if (overlappedGameObject != null)
            {
                BritetoActorBody overlappedActorBody = overlappedGameObject.GetComponent<BritetoActorBody>();
                if (overlappedActorBody != null)
                {
                    if (OnOverlappedActorBody != null)
                    {
                        OnOverlappedActorBody(overlappedActorBody, collider);
                    }
                }
            }
        }
    }
}
