/*
 * Base for actors that deal damage through an overlap body. A subclass builds its damage record in
 * CreateDamage during Awake and fills it in InitialiseDamage. The body's overlap callback then
 * reports each overlapped actor other than the attacker to the onHitActor delegate. Repeat hits
 * can be filtered per victim through an overlap set, either one this actor owns or one shared
 * through DamageData. OnEnable clears the attach actor, the caching flag and the sets, so
 * InitialiseDamage has to run after enabling or its settings are wiped.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public abstract class BritetoActorDamage : BritetoActor
    {
        public delegate void OnHitActorDelegate(BritetoActor actorVictim, DamageData damageData, Collider victimColliderHit);

        protected OnHitActorDelegate onHitActor;

        protected bool cacheOverlappedActors;
        /// <summary>
        /// Set passed in through DamageData by InitialiseDamage. When present it is used instead of
        /// ownedSet, so several damage actors can share one record of who was hit.
        /// </summary>
        protected OverlappedActorsSet sharedSet;
        protected OverlappedActorsSet ownedSet = new OverlappedActorsSet();

        public bool IsDamageCompleted { get; set; }
        public BritetoActor AttachActor { get; protected set; }

        public abstract BritetoDamageManager.DamageBase GetDamage();
        protected abstract void CreateDamage();
        public abstract bool IsSelf(BritetoActor actorOther);

        protected override void Awake()
        {
            base.Awake();

            CreateDamage();

            // Drops this actor and its Health from the behaviour manager's update list; a subclass
            // that needs ticking registers itself, as the physical one does in OnEnable.
            BritetoBehaviourManager.RemoveUpdate(this);
            BritetoBehaviourManager.RemoveUpdate(Health);

            GetActorBody<BritetoActorBodyDamage>().BindOverlappedActorBodyDelegate(OnOverlappedActorBody);
        }

        void Start()
        {

        }

        protected override void OnEnable()
        {
            base.OnEnable();

            this.AttachActor = null;
            this.cacheOverlappedActors = false;

            ClearOwnedOverlappedActors();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            ClearOwnedOverlappedActors();
        }

        protected override void OnDestroy()
        {
            // Unbinds before the base teardown so the body no longer calls into this actor.
            GetActorBody<BritetoActorBodyDamage>().UnbindOverlappedActorBodyDelegate(OnOverlappedActorBody);

            ClearDelegates();

            base.OnDestroy();
        }

        public void SetOnHitActorDelegate(OnHitActorDelegate newOnHitActor)
        {
            onHitActor = newOnHitActor;
        }

        void ClearDelegates()
        {
            onHitActor = null;
        }

        protected void ClearOwnedOverlappedActors()
        {
            // Only the reference to the shared set is dropped; its contents belong to whoever
            // supplied it.
            sharedSet = null;

            ownedSet.Clear();
        }

        public void GetCollider<T>(out T outCollider) where T : Collider
        {
            GetActorBody<BritetoActorBodyDamage>().GetCollider<T>(out outCollider);
        }

        public virtual void OnOverlappedActorBody(BritetoActorBody overlappedActorBody, Collider overlappedCollider)
        {
            var actorVictim = overlappedActorBody.GetComponentInParent<BritetoActor>();
            if (actorVictim != null && IsSelf(actorVictim) == false)
            {
                // With caching on, a victim already in the chosen set is skipped; otherwise it is
                // added and reported, so each actor is hit once per set.
                var overlappSet = sharedSet == null ? ownedSet : sharedSet;
                if (cacheOverlappedActors == false
                        ||  (
                                overlappSet.Contains(actorVictim) == false
                            )
                    )
                {
                    var damage = GetDamage();

                    if (cacheOverlappedActors)
                    {
                        overlappSet.Add(actorVictim);
                    }

                    if (onHitActor != null)
                    {
                        onHitActor(actorVictim, damage.damageData, overlappedCollider);
                    }
                }
            }
        }

        public override void OnDoDamage(ActorVictimHitData actorHitData, out ActorVictimHitResponse actorHitResponse)
        {
            // A damage actor struck by other damage takes nothing and answers NoDamage.
            actorHitResponse = default;
            actorHitResponse.damageTaken = 0;
            actorHitResponse.victimResponseTypeHash = VictimHitResponseType.NoDamage;
        }

        public override void OnRespondToVictimDamageTaken(ActorVictimHitResponse actorVictimHitResponse)
        {

        }

        public virtual void InitialiseDamage<T>(DamageClassDefinition damageClassDefinition, DoDamageData<T> doDamageData) where T : DamageClassBase
        {
            sharedSet = doDamageData.damageData.sharedSet;
        }

        protected void DebugDrawCollider(Color clr, float displayTime = 0.0f)
        {
            var actorBody = GetActorBody<BritetoActorBodyDamage>();
            if (actorBody)
            {
                actorBody.DebugDrawCollider(clr, displayTime);
            }
        }
    }
}
