/*
 * Area damage that grows a sphere over time. InitialiseDamage copies radii, timings and the damage
 * rate from the AoE definition and enables a sphere collider at the spawn pose. UpdateScript then
 * advances either a fixed lifetime or a growth phase each tick until IsDamageCompleted is set.
 * Damage per tick is the per-second rate times the frame time, and overlaps are passed to
 * onHitActor with the current damage data.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public class BritetoActorDamageAoE : BritetoActorDamage
    {
        protected BritetoDamageManager.DamageAoE damage;

        public override void UpdateScript()
        {
            base.UpdateScript();

            if (IsDamageCompleted == false)
            {
                var lifeTime = damage.lifeTime;

                // A positive lifeTime counts down and leaves the radius as set at initialise;
                // otherwise the radius grows from inner to outer over growthTime.
                if (lifeTime > 0)
                {
                    lifeTime = Mathf.Max(lifeTime - Time.deltaTime, 0.0f);
                    if (lifeTime <= 0)
                    {
                        IsDamageCompleted = true;
                    }

                    damage.lifeTime = lifeTime;
                }
                else
                {
                    var growthTime = damage.growthTimeCurr;
                    var growthRadius = damage.radiusOuter - damage.radiusInner;
                    growthTime = Mathf.Max(growthTime - Time.deltaTime, 0.0f);

                    damage.growthTimeCurr = growthTime;
                    // The radius goes linearly from inner to outer. With inner 1, outer 5 and
                    // growth 2, after 0.5 s curr is 1.5, so 4 * 0.5 * 0.5 = 1, plus 1 gives 2,
                    // squared 4. With growthTime 0 the reciprocal is 0, the radius stays at inner
                    // and the damage completes on the first tick.
                    growthRadius *= (damage.growthTimeStart - growthTime) * damage.growthTimeRecip;
                    growthRadius += damage.radiusInner;
                    damage.radiusDamageSqr = growthRadius * growthRadius;

                    GetCollider<SphereCollider>(out var sphereCollider);
                    if (sphereCollider != null)
                    {
                        sphereCollider.radius = growthRadius;
                    }

                    if (growthTime <= 0)
                    {
                        IsDamageCompleted = true;
                    }

                    // Nudges the position up or down by at most 0.000005 units each tick.
                    var offset = (Random.value - 0.5f) * 0.00001f;
                    transform.position += Vector3.up * offset;
                }

                // Damage for this tick only: 10 per second at 0.02 s gives 0.2.
                damage.damageData.damageAmount = damage.damageAmountPerSecond * Time.deltaTime;
            }
        }

        protected override void CreateDamage()
        {
            damage = new BritetoDamageManager.DamageAoE();
        }

        public override void InitialiseDamage<T>(DamageClassDefinition damageClassDefinition, DoDamageData<T> doDamageData)
        {
            // Expects an AoE definition and an AoE class. A cast to another type yields null, and
            // the first field read throws.
            var damageClassAoEDefinition = damageClassDefinition as DamageClassAoEDefinition;
            var damageClassAoE = doDamageData.damageClass as DamageClassAoE;
            var damageData = doDamageData.damageData;

            damageData.hitReactionTypeHash = damageClassAoEDefinition.hitReactionTypeHash;

            damage.lifeTime = damageClassAoEDefinition.lifeTime;
            damage.growthTimeStart = damageClassAoEDefinition.growthTime;
            damage.growthTimeCurr = damageClassAoEDefinition.growthTime;
            damage.growthTimeRecip = (damageClassAoEDefinition.growthTime > 0.0f) ? 1.0f / damageClassAoEDefinition.growthTime : 0.0f;

            damage.damageThetaOrAngle = damageClassAoEDefinition.damageAngle;
            damage.radiusInner = damageClassAoEDefinition.innerRadius;
            damage.radiusOuter = damageClassAoEDefinition.outerRadius;
            damage.radiusDamageSqr = damage.radiusInner * damage.radiusInner;

            damage.damageAmountPerSecond = damageClassAoEDefinition.damageAmountPerSecond;
            damage.damageData = damageData;

            cacheOverlappedActors = damageClassAoEDefinition.cacheOverlappedActors;

            // With a lifetime the collider starts at the larger radius, since no growth runs;
            // otherwise it starts at the inner radius and UpdateScript widens it.
            var colliderExtents = damageClassAoEDefinition.innerRadius;
            if (damage.lifeTime > 0)
            {
                colliderExtents = Mathf.Max(damageClassAoEDefinition.innerRadius, damageClassAoEDefinition.outerRadius);
            }

            EnableCollider(PhysicalColliderPrimitiveType.Sphere, new Vector3(colliderExtents, 0, 0), damageClassAoEDefinition.collisionLayerName);

            transform.position = damageClassAoE.spawnPosition;
            transform.rotation = damageClassAoE.spawnRotation;

            IsDamageCompleted = false;
        }

        public override BritetoDamageManager.DamageBase GetDamage()
        {
            return damage;
        }

        public override bool IsSelf(BritetoActor actorOther)
        {
            return damage.damageData.actorAttacker == actorOther;
        }

        public override void OnOverlappedActorBody(BritetoActorBody overlappedActorBody, Collider overlappedCollider)
        {
            var actorVictim = overlappedActorBody.GetComponentInParent<BritetoActor>();
            if (actorVictim != null && IsSelf(actorVictim) == false)
            {
                var overlappSet = sharedSet == null ? ownedSet : sharedSet;
                // Victims already in the set are skipped, but this override does not add to it.
                if (cacheOverlappedActors == false
                        ||  (
                                overlappSet.Contains(actorVictim) == false
                            )
                    )
                {
                    var damage = GetDamage();

                    if (onHitActor != null)
                    {
                        onHitActor(actorVictim, damage.damageData, overlappedCollider);
                    }
                }
            }
        }

        public void EnableCollider(PhysicalColliderPrimitiveType colliderPrimitiveType, Vector3 colliderExtents, string collisionLayerName)
        {
            GetActorBody<BritetoActorBodyDamage>().EnableCollider(colliderPrimitiveType,  colliderExtents, collisionLayerName);
        }
    }
}
