/*
 * Gives a game object a health component, an allegiance and an optional human player slot, and
 * links it to a separate body and brain that callers fetch by type. Awake sets a neutral
 * allegiance and an unassigned player index. Unless a subclass turns it off, Awake also registers
 * the actor for managed updates, which OnDestroy undoes. Incoming hits go through OnDoDamage,
 * which fills a full-damage response and subtracts the amount from health.
 */
using UnityEngine;


using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.DamageModule;

namespace Briteto.ContentLibrary
{
    [RequireComponent(typeof(BritetoHealth))]
    public class BritetoActor : BritetoBehaviour
    {
        // Properties
        public BritetoHealth Health { get; protected set; }

        // Public Variables
        public BritetoActorBody ActorBody;
        public BritetoActorBrain ActorBrain;

        public BritetoActorAllegiance Allegiance { get; protected set; }

        // Protected Variables
        protected bool shouldStartUpdatingOnAwake = true;
        /// <summary>
        /// Holds a value from zero to PlayerCount minus one, or the Unassigned value;
        /// IsHumanControlled depends only on this.
        /// </summary>
        protected int playerIndex;

        // Functions

        // Unity Functions
        protected override void Awake()
        {
            base.Awake();

            Health = GetComponent<BritetoHealth>();
            Allegiance = BritetoActorAllegiance.Neutral;

            playerIndex = (int)PlayerIndexTypes.Unassigned;

            if (shouldStartUpdatingOnAwake)
            {
                BritetoBehaviourManager.AddUpdate(this);
            }
        }

        protected override void OnDestroy()
        {
            BritetoBehaviourManager.RemoveUpdate(this);

            base.OnDestroy();
        }

        public override void UpdateScript()
        {
            base.UpdateScript();
        }

        // Public Functions
        public virtual void AssignPlayerIndex(int inPlayerIndex)
        {
            // Out-of-range indices fall back to Unassigned rather than being clamped: with a
            // PlayerCount of 2, index 1 is kept, while 2 or -1 leaves the actor unassigned and so
            // not human controlled.
            if (inPlayerIndex >= 0 && inPlayerIndex < Singleton<BritetoInputManager>.Instance.PlayerCount)
            {
                playerIndex = inPlayerIndex;
            }
            else
            {
                playerIndex = (int)PlayerIndexTypes.Unassigned;
            }
        }

        public virtual void UnassignPlayerIndex()
        {
            playerIndex = (int)PlayerIndexTypes.Unassigned;
        }

        public virtual int GetPlayerIndex()
        {
            return playerIndex;
        }

        public virtual bool IsHumanControlled()
        {
            return playerIndex != (int)PlayerIndexTypes.Unassigned;
        }

        /// <summary>
        /// Returns null when no body is set or the body is not of type T, so callers must check the
        /// result.
        /// </summary>
        public T GetActorBody<T>() where T: BritetoActorBody
        {
            return ActorBody as T;
        }

        public T GetActorBrain<T>() where T : BritetoActorBrain
        {
            return ActorBrain as T;
        }

        public Vector3 GetCentreOfMass()
        {
            // Falls back to the world origin when no body is set, and to the body's transform
            // position when the body has no Rigidbody.
            Vector3 value = Vector3.zero;
            BritetoActorBody body = GetActorBody<BritetoActorBody>();
            if (body != null)
            {
                Rigidbody rigidbody = body.Rigidbody;
                value = rigidbody != null ? rigidbody.worldCenterOfMass : body.transform.position;
            }
            return value;
        }

        /// <summary>
        /// The out response always reports full damage equal to the incoming amount, whatever the
        /// health component then does with it.
        /// </summary>
        public virtual void OnDoDamage(ActorVictimHitData actorHitData, out ActorVictimHitResponse actorHitResponse)
        {
            float damageAmount = actorHitData.damageData.damageAmount;

            actorHitResponse.userData = null;
            actorHitResponse.damageTaken = damageAmount;
            actorHitResponse.victimResponseTypeHash = VictimHitResponseType.FullDamage;
            actorHitResponse.customFloatData = 0.0f;
            actorHitResponse.customIntData = 0;
            actorHitResponse.actorVictim = this;
            actorHitResponse.damageDefinitionNameHash = actorHitData.damageData.damageDefinitionNameHash;
            // The source position is taken from the attacking actor's body transform; with no
            // damage actor the zero vector is reported instead.
            if (actorHitData.damageData.damageActor != null)
            {
                actorHitResponse.damagePosition = actorHitData.damageData.damageActor.ActorBody.transform.position;
            }
            else
            {
                actorHitResponse.damagePosition = Vector3.zero;
            }
            Health.TakeHealth(damageAmount);
        }

        // Entities do not respond to victim damage taken....
        public virtual void OnRespondToVictimDamageTaken(ActorVictimHitResponse actorVictimHitResponse)
        {
        }

        public virtual void OnInteractableUsed(InteractableObject interactableObject, BritetoActor overlappingActor)
        {
        }

        public virtual void PickUpItem(GameObject item)
        {
        }

    }
}
