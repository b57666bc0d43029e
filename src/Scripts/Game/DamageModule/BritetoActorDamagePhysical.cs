/*
 * Damage carried by a collider that is either attached to an actor or placed at a spawn pose. It
 * registers for fixed updates while enabled. InitialiseDamage fills a DamagePhysical record from
 * the definition and the per-call class, then writes the updated DamageData back to the caller.
 * With autoDestroy the damage is marked completed on the first fixed update after initialising.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public class BritetoActorDamagePhysical : BritetoActorDamage
    {
        protected BritetoDamageManager.DamagePhysical damage;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Fixed update only, since Awake in the base removed this actor from the regular
            // update.
            BritetoBehaviourManager.AddFixedUpdate(this, 1000);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            BritetoBehaviourManager.RemoveFixedUpdate(this);
        }

        public override void FixedUpdateScript()
        {
            base.FixedUpdateScript();

            if (IsDamageCompleted == false && damage.autoDestroy)
            {
                IsDamageCompleted = true;
            }

            // Draws the collider in yellow for one second on every fixed step.
            DebugDrawCollider(Color.yellow, 1.0f);
        }

        protected override void CreateDamage()
        {
            damage = new BritetoDamageManager.DamagePhysical();
            // Keeps the parent transform as it is at Awake.
            damage.instanceParent = transform.parent;
        }

        public override void InitialiseDamage<T>(DamageClassDefinition damageClassDefinition,  DoDamageData<T> doDamageData)
        {
            base.InitialiseDamage(damageClassDefinition, doDamageData);

            var damageClassPhysicalDefinition = damageClassDefinition as DamageClassPhysicalDefinition;
            var damageClassPhysical = doDamageData.damageClass as DamageClassPhysical;
            var damageData = doDamageData.damageData;

            // damageData is a struct copy; its changes reach the caller only through the
            // write-back at the end.
            damageData.damageActor = this;

            // Zero means the definition's amount is used: a caller value of 0 with a definition of
            // 25 gives 25, while a caller value of 40 stays 40.
            if (damageData.damageAmount == 0.0f)
            {
                damageData.damageAmount = damageClassPhysicalDefinition.damageAmount;
            }

            damageData.hitReactionTypeHash = damageClassPhysicalDefinition.hitReactionTypeHash;

            damage.damageData = damageData;
            damage.autoDestroy = damageClassPhysical.autoDestroy;

            cacheOverlappedActors = damageClassPhysicalDefinition.cacheOverlappedActors;

            var colliderExtents = damageClassPhysicalDefinition.colliderExtents;
            // Scaled per axis: extents (1, 2, 1) with scale (2, 1, 1) become (2, 2, 1).
            colliderExtents.x *= damageClassPhysical.colliderExtentsScale.x;
            colliderExtents.y *= damageClassPhysical.colliderExtentsScale.y;
            colliderExtents.z *= damageClassPhysical.colliderExtentsScale.z;

            EnableCollider(damageClassPhysicalDefinition.colliderType, colliderExtents, damageClassPhysicalDefinition.collisionLayerName);

            var attachActor = damageClassPhysical.attachActor;
            // Attaching uses the named transform and the offset from the definition; without an
            // attach actor the spawn pose is applied directly.
            if (attachActor != null)
            {
                damage.Attach(this, attachActor, damageClassPhysicalDefinition.transformAttachName, damageClassPhysicalDefinition.attachOffset);
            }
            else
            {
                transform.position = damageClassPhysical.spawnPosition;
                transform.rotation = damageClassPhysical.spawnRotation;
            }

            AttachActor = attachActor;
            IsDamageCompleted = false;

            doDamageData.damageData = damageData;
        }

        public override BritetoDamageManager.DamageBase GetDamage()
        {
            return damage;
        }

        public override bool IsSelf(BritetoActor actorOther)
        {
            return damage.damageData.actorAttacker == actorOther;
        }

        public void EnableCollider(PhysicalColliderPrimitiveType colliderPrimitiveType, Vector3 colliderExtents, string collisionLayerName)
        {
            GetActorBody<BritetoActorBodyDamage>().EnableCollider(colliderPrimitiveType,  colliderExtents, collisionLayerName);
        }
    }
}
