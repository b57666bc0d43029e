/*
 * Central damage service for the game, run as a singleton component: it holds the damage
 * definitions, pools reusable damage actors and delivers hits to victims and attackers.
 * Definitions for the physical, raycast, AoE and direct kinds are loaded into dictionaries on
 * Awake, keyed by a hash of each definition's name. Callers start damage through the static
 * DoDamage<T>, which picks a per-kind method by T. Physical and AoE damage take an instance from a
 * pool and tick it every Update until it reports completion, then return it to the pool. Hits
 * reported through OnHitActor are batched per victim; each Update hands them to the victims,
 * gathers their responses per attacker and passes those to the attackers.
 * CreateDamagePoolsAndInstances must run before physical or AoE damage is requested, because those
 * paths use the pools and active lists it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Briteto;


namespace Briteto.ContentLibrary.DamageModule
{
    /// <summary>
    /// Awake builds the definitions but not the pools; the pools, active lists and instance parents
    /// exist only between CreateDamagePoolsAndInstances and DestroyDamagePoolsAndInstances.
    /// </summary>
    public class BritetoDamageManager : Singleton<BritetoDamageManager>
    {
        #region Members

        /// <summary>
        /// Base for the per-kind damage records. It pairs the DamageData that travels with every
        /// hit with the transform that instances are parented under.
        /// </summary>
        public abstract class DamageBase
        {
            public DamageData                                   damageData;
            public Transform                                    instanceParent;
        }

        /// <summary>
        /// Physical damage record. It adds the autoDestroy flag and Attach, which mounts a damage
        /// actor on a point of another actor's body.
        /// </summary>
        public class DamagePhysical : DamageBase
        {
            public bool                                         autoDestroy;

            /// <summary>
            /// Moves the damage actor to attachOffset with no rotation, then parents it to the
            /// attach actor's body. SetParent with false keeps the transform's local values rather
            /// than its world pose.
            /// </summary>
            public void Attach(BritetoActor actorDamage, BritetoActor attachActor, string attachTransformName, Vector3 attachOffset)
            {
                Transform attachActorDmg = actorDamage.transform;

                // Assigning position sets the world-space position, before any reparenting.
                attachActorDmg.position = attachOffset;
                attachActorDmg.rotation = Quaternion.identity;

                BritetoActorBody actorBody = attachActor.GetActorBody<BritetoActorBody>();
                // Matches attachTransformName against the body's children with a case-insensitive
                // ordinal comparison. If nothing matches the result is null, and the branch below
                // falls back to the body root.
                Transform attachBodyTransform = actorBody.transform.FindChildTransformByNameSubstring(attachTransformName, StringComparison.OrdinalIgnoreCase);

                if (attachBodyTransform != null)
                {
                    attachActorDmg.SetParent(attachBodyTransform, false);  
                }
                else
                {
                    // When no named attach point exists, the damage stays on the actor by
                    // parenting to the body's own transform.
                    attachActorDmg.SetParent(actorBody.transform, false);  
                }
            }
        }

        /// <summary>
        /// Raycast records carry only the shared base data.
        /// </summary>
        public class DamageRaycast : DamageBase
        {
        }

        /// <summary>
        /// Area damage record. It adds direction, angle, radius, lifetime, growth timing and
        /// per-second damage values; nothing in this class reads or writes them.
        /// </summary>
        public class DamageAoE : DamageBase
        {
            public Vector3                                      directionOfDamage;
            public float                                        damageThetaOrAngle;
            public float                                        radiusDamageSqr;

            public float                                        radiusInner;
            public float                                        radiusOuter;
            public float                                        lifeTime;
            public float                                        growthTimeStart;
            public float                                        growthTimeCurr;
            public float                                        growthTimeRecip;
            public float                                        damageAmountPerSecond;
        }


        /// <summary>
        /// The prefab is cloned maxPhysicalDamageInstances times. Each clone must carry a
        /// BritetoActorDamage component for the hit delegate and a BritetoActorDamagePhysical
        /// component for the pool.
        /// </summary>
        [Header("Physical Damage Actor Prefab")]
        [SerializeField]
        private GameObject                                      damageActorPhysicalPrefab;

        /// <summary>
        /// Cloned maxAoEDamageInstances times. Each clone needs BritetoActorDamage and
        /// BritetoActorDamageAoE components.
        /// </summary>
        [Header("Area of Effect Damage Actor Prefab")]
        [SerializeField]
        private GameObject                                      damageActorAoEPrefab;

        [Header("Physical Damage Definitions")]
        [SerializeField]
        private DamageClassPhysicalDefinition[]                 damageClassPhysicalDefinitions;
        /// <summary>
        /// Built in Awake from the serialized array. It is keyed by the definition name hash, and
        /// the first definition with a given hash wins.
        /// </summary>
        private Dictionary<int, DamageClassPhysicalDefinition>  damageClassPhysicalDefinitionDictionary;

        [Header("Raycast Damage Definitions")]
        [SerializeField]
        private DamageClassRaycastDefinition[]                  damageClassRaycastDefinitions;
        private Dictionary<int, DamageClassRaycastDefinition>   damageClassRaycastDefinitionDictionary;

        [Header("Area of Effect Damage Definitions")]
        [SerializeField]
        private DamageClassAoEDefinition[]                      damageClassAoEDefinitions;
        private Dictionary<int, DamageClassAoEDefinition>       damageClassAoEDefinitionDictionary;

        [Header("Direct Damage Definitions")]
        [SerializeField]
        private DamageClassDirectDefinition[]                   damageClassDirectDefinitions;
        private Dictionary<int, DamageClassDirectDefinition>    damageClassDirectDefinitionDictionary;

        [Header("Manager pools")]
        [SerializeField]
        private int                                             maxPhysicalDamageInstances = 64;
        [SerializeField]
        private int                                             maxAoEDamageInstances = 64;


        /// <summary>
        /// Idle instances waiting to be handed out. The Get and Put callbacks below toggle their
        /// active state.
        /// </summary>
        private PoolQueue<BritetoActorDamagePhysical>             damagePhysicalPoolQueue;
        private PoolQueue<BritetoActorDamageAoE>                  damageAoEPoolQueue;

        /// <summary>
        /// Instances handed out by DoDamage. They are ticked every Update until IsDamageCompleted,
        /// then removed and returned to their pool.
        /// </summary>
        private LinkedList<BritetoActorDamagePhysical>            activeDamagePhysicals;
        private LinkedList<BritetoActorDamageAoE>                 activeDamageAoEs;

        private GameObject                                      damageActorPhysicalInstanceParent;
        /// <summary>
        /// Created and hidden, but no instances are ever spawned under it.
        /// </summary>
        private GameObject                                      damageActorRaycastInstanceParent;
        private GameObject                                      damageActorAoEInstanceParent;

        /// <summary>
        /// Hits gathered during a frame, per victim. OnHitActor fills it and
        /// UpdateAndNotifyVictimsOfDamage drains and clears it.
        /// </summary>
        private Dictionary<BritetoActor, List<ActorVictimHitData>>        actorVictimHitDictionary;
        /// <summary>
        /// Victim responses, per attacker. They are collected in the victim step and sent and
        /// cleared in the attacker step of the same Update.
        /// </summary>
        private Dictionary<BritetoActor, List<ActorVictimHitResponse>>    actorAttackerVictimHitResponseDictionary;

        #endregion
        #region Unity

        protected override void Awake()
        {
            base.Awake();

            DontDestroy();

            // Populate the damage definitions.
            PopulateDamageDefinitionDictionaries();

            // Both batching dictionaries are created here, so OnHitActor and Update can run even
            // if the pools were never created.
            actorVictimHitDictionary                = new Dictionary<BritetoActor, List<ActorVictimHitData>>();

            actorAttackerVictimHitResponseDictionary = new Dictionary<BritetoActor, List<ActorVictimHitResponse>>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ActivateUpdate();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DeactivateUpdate();
        }

        /// <summary>
        /// Physical instances may be parented under other actors' bodies. Pulling them back under
        /// the pool parent lets destroying that parent reach them during teardown.
        /// </summary>
        protected virtual void OnApplicationQuit()
        {
            DetachAllActiveActorDamagePhysicals();
        }
        #endregion
        #region Update_hooks

        public void ActivateUpdate()
        {

        }

        public void DeactivateUpdate()
        {
            
        }

        #endregion

        /// <summary>
        /// Gives each of the four kinds a fresh dictionary and fills it from its serialized array.
        /// A null array would throw inside PopulateDefinitionDictionary.
        /// </summary>
        private void PopulateDamageDefinitionDictionaries()
        {
            damageClassPhysicalDefinitionDictionary = new Dictionary<int, DamageClassPhysicalDefinition>();
            PopulateDefinitionDictionary<DamageClassPhysicalDefinition>(damageClassPhysicalDefinitions, damageClassPhysicalDefinitionDictionary);

            damageClassRaycastDefinitionDictionary = new Dictionary<int, DamageClassRaycastDefinition>();
            PopulateDefinitionDictionary<DamageClassRaycastDefinition>(damageClassRaycastDefinitions, damageClassRaycastDefinitionDictionary);

            damageClassAoEDefinitionDictionary = new Dictionary<int, DamageClassAoEDefinition>();
            PopulateDefinitionDictionary<DamageClassAoEDefinition>(damageClassAoEDefinitions, damageClassAoEDefinitionDictionary);

            damageClassDirectDefinitionDictionary = new Dictionary<int, DamageClassDirectDefinition>();
            PopulateDefinitionDictionary<DamageClassDirectDefinition>(damageClassDirectDefinitions, damageClassDirectDefinitionDictionary);
        }

        /// <summary>
        /// Builds the physical and AoE pools, their active lists and parent objects, then fills
        /// each pool with prefab clones. The class itself never calls it, so a caller must run it
        /// before requesting physical or AoE damage.
        /// </summary>
        public void CreateDamagePoolsAndInstances()
        {
            damagePhysicalPoolQueue = new PoolQueue<BritetoActorDamagePhysical>(
                maxPhysicalDamageInstances,
                DamagePhysicalGet,
                DamagePhysicalPut,
                false
                );

            activeDamagePhysicals   = new LinkedList<BritetoActorDamagePhysical>();

            // Parented to the manager, so the spawned instances share the manager's lifetime and
            // hierarchy.
            damageActorPhysicalInstanceParent   = new GameObject("DamageActorPhysicalInstances");
            damageActorPhysicalInstanceParent.transform.parent  = transform;

            // Spawns maxPhysicalDamageInstances clones under the parent and puts each one into the
            // pool.
            SpawnDamageInstances(
                damagePhysicalPoolQueue,
                damageActorPhysicalPrefab,
                damageActorPhysicalInstanceParent,
                maxPhysicalDamageInstances
                );

            damageAoEPoolQueue      = new PoolQueue<BritetoActorDamageAoE>(
                maxAoEDamageInstances,
                DamageAoEGet,
                DamageAoEPut,
                false
                );

            activeDamageAoEs        = new LinkedList<BritetoActorDamageAoE>();

            damageActorRaycastInstanceParent    = new GameObject("DamageActorRaycastInstances");
            damageActorRaycastInstanceParent.transform.parent   = transform;
            // HideAndDontSave keeps this object out of the hierarchy view and out of saved scenes.
            damageActorRaycastInstanceParent.hideFlags          = HideFlags.HideAndDontSave;

            damageActorAoEInstanceParent        = new GameObject("DamageActorAoEInstances");
            damageActorAoEInstanceParent.transform.parent       = transform;

            SpawnDamageInstances(
                damageAoEPoolQueue,
                damageActorAoEPrefab,
                damageActorAoEInstanceParent,
                maxAoEDamageInstances
                );
        }

        /// <summary>
        /// Destroys the AoE instances and then the physical instances, along with their parents,
        /// and drops the lists and pools. The null checks let it run when the pools were never
        /// created, as from OnDestroy, and the Update methods skip null active lists afterwards.
        /// </summary>
        public void DestroyDamagePoolsAndInstances()
        {
            DestroyDamageInstances(damageActorAoEInstanceParent);
            if(activeDamageAoEs != null)
            {
                activeDamageAoEs.Clear();
            }
            activeDamageAoEs    = null;
            damageAoEPoolQueue  = null;


            DestroyDamageInstances(damageActorPhysicalInstanceParent);
            if(activeDamagePhysicals != null)
            {
                activeDamagePhysicals.Clear();
            }
            activeDamagePhysicals   = null;
            damagePhysicalPoolQueue = null;
        }
        #region Update_methods

        /// <summary>
        /// Unity calls this every frame while the component is enabled. Ticking damage first means
        /// hits raised during this frame's ticks reach victims and attackers in the same frame; the
        /// victim step must run before the attacker step because it produces the responses the
        /// attacker step sends.
        /// </summary>
        public void Update()
        {
            UpdateActiveActorDamagePhysicals();

            UpdateActiveActorDamageAoEs();

            UpdateAndNotifyVictimsOfDamage();

            UpdateAndNotifyAssailantsOfDamageResponses();
        }

        /// <summary>
        /// Ticks every active physical instance and returns each finished one to the pool.
        /// </summary>
        private void UpdateActiveActorDamagePhysicals()
        {
            if (activeDamagePhysicals != null)
            {
                BritetoActorDamagePhysical actorDamage;

                // Debug Removal data point.
                LinkedListNode<BritetoActorDamagePhysical> it = activeDamagePhysicals.First;
                LinkedListNode<BritetoActorDamagePhysical> next;
                while (it != null)
                {
                    // Next is read before the completion callback runs. That callback removes the
                    // current node, and a removed LinkedListNode no longer links to its successor,
                    // so the walk would otherwise stop early.
                    next        = it.Next;
                    actorDamage = it.Value;

                    actorDamage.UpdateScript();

                    // Checked after UpdateScript, so an instance that finishes during this tick is
                    // pooled in the same frame.
                    if (actorDamage.IsDamageCompleted)
                    {
                        OnDamagePhysicalCompleted (actorDamage);                    
                    }

                    it          = next;
                }
            }

        }

        /// <summary>
        /// Same walk as the physical version, over the AoE list, with next cached for the same
        /// removal reason.
        /// </summary>
        private void UpdateActiveActorDamageAoEs()
        {
            if (activeDamageAoEs != null)
            {
                BritetoActorDamageAoE actorDamage;

                // Debug Removal data point.
                LinkedListNode<BritetoActorDamageAoE> it = activeDamageAoEs.First;
                LinkedListNode<BritetoActorDamageAoE> next;
                while (it != null)
                {
                    next        = it.Next;
                    actorDamage = it.Value;

                    actorDamage.UpdateScript();
                
                    if (actorDamage.IsDamageCompleted)
                    {
                        OnDamageAoECompleted(actorDamage);                    
                    }

                    it          = next;
                }
            }
        }

        /// <summary>
        /// For each victim and each of its hits, calls the victim's OnDoDamage, which returns a
        /// response, and files that response under the attacker named in the hit's damageData. For
        /// example, if victim A is hit by attackers X and Y and victim B by X, X's list gets two
        /// responses and Y's gets one. The order follows dictionary enumeration.
        /// </summary>
        private void UpdateAndNotifyVictimsOfDamage()
        {
            BritetoActor                  actorAttacker;
            BritetoActor                  actorVictim;
            List<ActorVictimHitData>    listActorHitVictimData;
            ActorVictimHitResponse      actorHitResponse;
            List<ActorVictimHitResponse> listActorHitVictimResponse = null;

            // We need to work out which messages we need to dispatch back to the any victim that took damage from attacker's damage instances.

            foreach (KeyValuePair<BritetoActor, List<ActorVictimHitData>> kvpActorVictimHitData in actorVictimHitDictionary )
            {
                actorVictim               = kvpActorVictimHitData.Key;
                listActorHitVictimData    = kvpActorVictimHitData.Value;

                int countActorHitVictimData = listActorHitVictimData.Count;
                for (int jHit = 0; jHit < countActorHitVictimData; jHit++)
                {
                    ActorVictimHitData actorHitVictimData = listActorHitVictimData[jHit];
                    // The attacker comes from the hit's damage data, so one victim's list can feed
                    // several attacker lists.
                    actorAttacker = actorHitVictimData.damageData.actorAttacker;

                    // Notify the victim that it has been hit, expect a feedback response right away.
                    actorVictim.OnDoDamage(actorHitVictimData, out actorHitResponse);

                    // Does this attacker dispatch list exist? If not then make one.
                    
                    if (actorAttackerVictimHitResponseDictionary.TryGetValue(actorAttacker, out listActorHitVictimResponse) == false)
                    {
                        // A list is created the first time an attacker appears this frame. It
                        // lives until the attacker step clears the dictionary.
                        listActorHitVictimResponse  = new List<ActorVictimHitResponse>();
                        actorAttackerVictimHitResponseDictionary.Add(actorAttacker, listActorHitVictimResponse);
                    }

                    // Append the victim dispatch list to the attacker dispatch list for batch dispatch in the same frame.
                    if (listActorHitVictimResponse != null)
                    {
                        listActorHitVictimResponse.Add(actorHitResponse);
                    }
                }
            }

            // Clear the per frame victim hit dictionary to allow it to store data for the next frame lifecycle.
            actorVictimHitDictionary.Clear();
        }
        #endregion

        /// <summary>
        /// Delivers each attacker's collected victim responses, in the order they were added during
        /// the victim step.
        /// </summary>
        private void UpdateAndNotifyAssailantsOfDamageResponses()
        {
            BritetoActor actorAttacker;
            List<ActorVictimHitResponse> listActorHitVictimResponse;

            // Notify attackers of their victims damage response consequences.
            foreach (KeyValuePair<BritetoActor, List<ActorVictimHitResponse>> kvp in actorAttackerVictimHitResponseDictionary)
            {
                actorAttacker               = kvp.Key;
                listActorHitVictimResponse  = kvp.Value;
                int countActorHitVictimData = listActorHitVictimResponse.Count;
                for (int jHit = 0; jHit < countActorHitVictimData; jHit++)
                {
                    actorAttacker.OnRespondToVictimDamageTaken(listActorHitVictimResponse[jHit]);
                }
            }


            // Clear the attacker dispatch dictionary to allow it to store data on the next frame lifecycle.
            actorAttackerVictimHitResponseDictionary.Clear();
        }

        #region Destroy

        /// <summary>
        /// Tears down pools and instances first, while the parent objects are still referenced,
        /// then drops the definition dictionaries before the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            DestroyDamagePoolsAndInstances();

            damageClassDirectDefinitionDictionary   = null;
            damageClassAoEDefinitionDictionary      = null;
            damageClassRaycastDefinitionDictionary  = null;
            damageClassPhysicalDefinitionDictionary = null;

            base.OnDestroy();
        }
        #endregion

        #region Definition_methods

        /// <summary>
        /// Hashes each definition's name and hit reaction type, stores both hashes on the
        /// definition object, and indexes the definition by its name hash. If a later entry has a
        /// hash already present, it is logged and skipped, so the first one stays in use.
        /// </summary>
        private void PopulateDefinitionDictionary<T>(T[] damageClassDefinitions, Dictionary<int, T> damageClassDefinitionDictionary) where T:DamageClassDefinition
        {
            T damageClassDefinition;
            int countDefinitions = damageClassDefinitions.Length;
            for (int iDefinition = 0; iDefinition < countDefinitions; iDefinition++)
            {
                damageClassDefinition                       = damageClassDefinitions[iDefinition];
                // The stored hash is what DoDamage callers pass as damageDefinitionNameHash, and
                // what GetDamageDefinition looks up.
                damageClassDefinition.definitionNameHash    = StringExtensions.ToHash(damageClassDefinition.definitionName, true);
                damageClassDefinition.hitReactionTypeHash   = StringExtensions.ToHash(damageClassDefinition.hitReactionType, true);

                if(damageClassDefinitionDictionary.ContainsKey(damageClassDefinition.definitionNameHash) == false)
                {
                    damageClassDefinitionDictionary.Add( damageClassDefinition.definitionNameHash, damageClassDefinition );
                }
                else
                {
                    Debug.LogErrorFormat("Trying to add duplicate physical damage definition {0}", damageClassDefinition.definitionName);
                }
            }            
        }

        /// <summary>
        /// Selects a dictionary by exact type equality with T. For example,
        /// GetDamageDefinition&lt;DamageClassAoEDefinition&gt;(h, out d) searches only the AoE
        /// dictionary. An unknown hash returns false with damageDefinition null. Any other T,
        /// including a subclass of a listed type, logs and returns false.
        /// </summary>
        public bool GetDamageDefinition<T>(int definitionNameHash, out T damageDefinition) where T:DamageClassDefinition
        {
            damageDefinition            = null;
            
            bool result                 = false;

            if (typeof(T) == typeof(DamageClassPhysicalDefinition))
            {
                DamageClassPhysicalDefinition damageClassPhysicalDefinition = null;
                if (damageClassPhysicalDefinitionDictionary.TryGetValue(definitionNameHash, out damageClassPhysicalDefinition))
                {
                    damageDefinition    = damageClassPhysicalDefinition as T;
                    result              = true;
                }
            } 
            else if (typeof(T) == typeof(DamageClassRaycastDefinition))
            {
                DamageClassRaycastDefinition damageClassRaycastDefinition = null;
                if (damageClassRaycastDefinitionDictionary.TryGetValue(definitionNameHash, out damageClassRaycastDefinition))
                {
                    damageDefinition    = damageClassRaycastDefinition as T;
                    result              = true;
                }
            }
            else if (typeof(T) == typeof(DamageClassAoEDefinition))
            {
                DamageClassAoEDefinition damageClassAoEDefinition = null;
                if (damageClassAoEDefinitionDictionary.TryGetValue(definitionNameHash, out damageClassAoEDefinition))
                {
                    damageDefinition    = damageClassAoEDefinition as T;
                    result              = true;
                }
            }

            else if (typeof(T) == typeof(DamageClassDirectDefinition))
            {
                DamageClassDirectDefinition damageClassDirectDefinition = null;
                if (damageClassDirectDefinitionDictionary.TryGetValue(definitionNameHash, out damageClassDirectDefinition))
                {
                    damageDefinition    = damageClassDirectDefinition as T;
                    result              = true;
                }
            }
            else
            {
                Debug.LogFormat("Unhandled damage class definition of type <b><color=#00FF90>{0}</color></b> encountered!", typeof(T).ToString());
            }

            return result;
        }
        #endregion
        #region Damage_instancing


        /// <summary>
        /// Clones the prefab instanceCount times at the origin, parents each clone under
        /// instanceParent, binds the hit callback and puts the clone into the pool. A count of zero
        /// or less spawns nothing.
        /// </summary>
        private void SpawnDamageInstances<T>(PoolQueue<T> damagePoolQueue, GameObject prefab, GameObject instanceParent, int instanceCount) where T:BritetoActorDamage
        {
            GameObject goNewActorDamage;
            // Pre-decrement runs the loop exactly instanceCount times, with instanceCount going
            // from count-1 down to 0.
            while ((--instanceCount) >= 0)
            {
                goNewActorDamage                    = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);

                // Instantiate already appends "(Clone)" to the name, and the suffix counts down.
                // With a count of 3, the names end in 3, 2, then 1.
                goNewActorDamage.name               = string.Format("{0} {1}", goNewActorDamage.name, instanceCount + 1);
                goNewActorDamage.transform.parent   = instanceParent.transform;

                // Bind the OnHitActor to the new actor damage.
                goNewActorDamage.GetComponent<BritetoActorDamage>().SetOnHitActorDelegate(OnHitActor);

                // Prepare the actor damage for unparented release when colliding with a victim.
                CreatePoolElement(damagePoolQueue, goNewActorDamage);
            }
        }

        /// <summary>
        /// Destroys each child and then the parent. Unity defers Destroy to the end of the frame,
        /// so enumerating the children while queuing their destruction does not disturb the loop.
        /// </summary>
        private void DestroyDamageInstances (GameObject instanceParent)
        {
            // If damage instance exists get rid of it.
            if (instanceParent != null)
            {
                foreach (Transform tfmDmgInst in instanceParent.transform)
                {
                    GameObject.Destroy(tfmDmgInst.gameObject);
                }
                GameObject.Destroy(instanceParent);
            }
        }
        #endregion
        #region Damage_methods

        /// <summary>
        /// Static entry point. It returns false when no manager instance exists, when T is not one
        /// of the four exact damage classes, or when the per-kind method fails; the raycast path
        /// always returns false. The casts to a concrete DoDamageData type succeed because T has
        /// just been matched exactly.
        /// </summary>
        public static bool DoDamage<T>(DoDamageData<T> doDamageData)  where T: DamageClassBase
        {
            BritetoDamageManager britetoDamageManager   = BritetoDamageManager.Instance;

            bool result                             = false;

            if (britetoDamageManager != null)
            {
                if (typeof(T) == typeof(DamageClassPhysical))
                {
                    result = britetoDamageManager.DoDamagePhysical(doDamageData as DoDamageData<DamageClassPhysical>);
                }
                else if (typeof(T) == typeof(DamageClassRaycast))
                {
                    result = britetoDamageManager.DoDamageRaycast(doDamageData as DoDamageData<DamageClassRaycast>);
                } 
                else if (typeof(T) == typeof(DamageClassAoE))
                {
                    result = britetoDamageManager.DoDamageAoE(doDamageData as DoDamageData<DamageClassAoE>);
                } 
                else if (typeof(T) == typeof(DamageClassDirect))
                {
                    result = britetoDamageManager.DoDamageDirect(doDamageData as DoDamageData<DamageClassDirect>);
                }
                else
                {
                    Debug.LogFormat("Damage class <b><color=#00FF90>{0}</color></b> unhandled, implement!", typeof(T).ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Puts a new instance into the pool that matches T. An instance of any other type is left
        /// unpooled.
        /// </summary>
        private void CreatePoolElement<T>(PoolQueue<T> damagePoolQueue, GameObject goNewActorDamage) where T: BritetoActorDamage
        {
            if (typeof(T) == typeof(BritetoActorDamagePhysical))
            {
                PoolQueue<BritetoActorDamagePhysical> damagePhysicalPoolQueue    = damagePoolQueue as PoolQueue<BritetoActorDamagePhysical>;
                BritetoActorDamagePhysical actorDamagePhysical                    = goNewActorDamage.GetComponent<BritetoActorDamagePhysical>();
                damagePhysicalPoolQueue.Put(actorDamagePhysical);      
            }
            else if (typeof(T) == typeof(BritetoActorDamageAoE))
            {
                PoolQueue<BritetoActorDamageAoE> damageAoEPoolQueue    = damagePoolQueue as PoolQueue<BritetoActorDamageAoE>;
                BritetoActorDamageAoE actorDamageAoE                    = goNewActorDamage.GetComponent<BritetoActorDamageAoE>();
                damageAoEPoolQueue.Put(actorDamageAoE);   
            }
        }

        /// <summary>
        /// Dispatches on the damage class type stored in stopDamageData. A missing manager or null
        /// data does nothing.
        /// </summary>
        public static void StopDamage(StopDamageData stopDamageData)
        {
            BritetoDamageManager damageManagerInst = Singleton<BritetoDamageManager>.Instance;
            if(damageManagerInst != null && stopDamageData != null)
            {
                if (stopDamageData.damageClassTypeHash == DamageClassType.Physical)
                {
                   damageManagerInst.StopDamagePhysical(stopDamageData);
                }
                else if (stopDamageData.damageClassTypeHash == DamageClassType.Raycast)
                {
                   damageManagerInst.StopDamageRaycast(stopDamageData);
                }
                else if (stopDamageData.damageClassTypeHash == DamageClassType.AoE)
                {
                   damageManagerInst.StopDamageAoE(stopDamageData);
                }
            }
        }

        /// <summary>
        /// Looks up the physical definition, takes a pooled instance, initialises it with the
        /// definition and request, and appends it to the active list so Update will tick it. It
        /// returns false, without logging, when the hash has no definition, and returns false with
        /// a warning when the pool is empty.
        /// </summary>
        private bool DoDamagePhysical(DoDamageData<DamageClassPhysical> doDamageData)
        {
            // Get the definition.
            DamageClassPhysicalDefinition damageClassPhysicalDefinition = null;

            bool result = false;
            
            if (GetDamageDefinition<DamageClassPhysicalDefinition>(doDamageData.damageData.damageDefinitionNameHash, out damageClassPhysicalDefinition))
            {
                // Get a damage actor from the pool.
                BritetoActorDamagePhysical actorDamage    = damagePhysicalPoolQueue.Get();
                if(actorDamage != null)
                {
                    // Set definitions and script settings.
                    actorDamage.InitialiseDamage(damageClassPhysicalDefinition, doDamageData);
                    
                    activeDamagePhysicals.AddLast(actorDamage);

                    result = true;
                }
                else
                {
                    Debug.LogWarning ("Could not get a BritetoActorDamagePhysical from the damage pool, reduce the amount of damage performed per frame or increase <b>maxPhysicalDamageInstances</b>");
                }
            
            }

            return result;
        }

        private bool DoDamageRaycast(DoDamageData<DamageClassRaycast> doDamageData)
        {
            return false;
        }

        /// <summary>
        /// Same flow as the physical path, using the AoE definition, pool and active list.
        /// </summary>
        private bool DoDamageAoE(DoDamageData<DamageClassAoE> doDamageData)
        {
            // Get the definition.
            DamageClassAoEDefinition damageClassAoEDefinition = null;

            bool result = false;
            
            if (GetDamageDefinition<DamageClassAoEDefinition>(doDamageData.damageData.damageDefinitionNameHash, out damageClassAoEDefinition))
            {
                // Get a damage actor from the pool.
                BritetoActorDamageAoE actorDamage    = damageAoEPoolQueue.Get();
                if(actorDamage != null)
                {
                    // Set definitions and script settings.
                    actorDamage.InitialiseDamage(damageClassAoEDefinition, doDamageData);
                    
                    activeDamageAoEs.AddLast(actorDamage);

                    result = true;
                }
                else
                {
                    Debug.LogWarning ("Could not get a BritetoActorDamageAoE from the damage pool, reduce the amount of damage performed per frame or increase <b>maxAoEDamageInstances</b>");
                }
            
            }

            return result;
        }


        /// <summary>
        /// Direct damage uses no instance; the hit is queued through OnHitActor and reaches the
        /// victim on the next Update. A damageAmount of 0 in the request means use the definition's
        /// amount. For example, 0 with a definition of 25 becomes 25, while a request of 10 stays
        /// 10. The hit reaction always comes from the definition.
        /// </summary>
        private bool DoDamageDirect(DoDamageData<DamageClassDirect> doDamageData)
        {
            bool result = false;
            
            DamageClassDirectDefinition damageClassDirectDefinition = null;
            // No pool action is required for direct damage.
            if (GetDamageDefinition<DamageClassDirectDefinition>(doDamageData.damageData.damageDefinitionNameHash, out damageClassDirectDefinition))
            {
                DamageData dmgData              = doDamageData.damageData;
                BritetoActor actorVictim          = doDamageData.damageClass.actorVictim;

                if(dmgData.damageAmount == 0)
                {
                    dmgData.damageAmount        = damageClassDirectDefinition.damageAmount;
                }

                dmgData.hitReactionTypeHash     = damageClassDirectDefinition.hitReactionTypeHash;

                // NULL is being passed as colliderHit as this only applies to victim collider hits, could conceivably be the only collider on the actor... but to be safe we set to null.
                OnHitActor(actorVictim, dmgData, null);

                result = true;
            }
            return result;
        }

        /// <summary>
        /// Finds the active instance whose definition hash, attacker and object identity all match
        /// the request. It moves that instance back under the pool parent and marks it completed,
        /// so the next Update returns it to the pool. It stops at the first match, and no match
        /// does nothing.
        /// </summary>
        private void StopDamagePhysical(StopDamageData stopDamageData)
        {
            TDebug.Assert(stopDamageData.actorDamage != null, string.Format("StopDamageData.actorDamage was null for attacker {0}, make sure StopDamageData.actorDamage is assigned in the game specific OnDoDamage methods.", stopDamageData.actorAttacker == null ? "destroyed actor" : stopDamageData.actorAttacker.name));

            if (activeDamagePhysicals != null)
            {
                BritetoActorDamagePhysical actorDamage;

                // Debug Removal data point.
                LinkedListNode<BritetoActorDamagePhysical> it = activeDamagePhysicals.First;
                LinkedListNode<BritetoActorDamagePhysical> next;
                while (it != null)
                {
                    next        = it.Next;
                    actorDamage = it.Value;

                    BritetoDamageManager.DamageBase damageBase = actorDamage.GetDamage();
                    // Because some damage plugins could have used simple OnDamageElementHit methods, we need to be sure of our outcomes, hence anotherchecking using the current active actorDamage.
                    if (damageBase.damageData.damageDefinitionNameHash == stopDamageData.damageDefinitionNameHash
                    // Match the attacker, now held in the DamageData.
                    &&  damageBase.damageData.actorAttacker == stopDamageData.actorAttacker
                    &&  actorDamage == stopDamageData.actorDamage)
                    {
                        // SetParent keeps the world pose here, which rewrites localScale to
                        // preserve world scale, so the scale is reset to one afterwards.
                        if(actorDamage.gameObject.transform.parent != damageActorPhysicalInstanceParent.transform)
                        {
                            actorDamage.gameObject.transform.SetParent(damageActorPhysicalInstanceParent.transform);
                            actorDamage.transform.localScale = Vector3.one;
                        }

                        // Make the damage finish its course.
                        actorDamage.IsDamageCompleted = true;

                        return;
                    }

                    it          = next;
                }
            }
        }

        private void StopDamageRaycast(StopDamageData stopDamageData)
        {
        }

        private void StopDamageAoE(StopDamageData stopDamageData)
        {
        }

        /// <summary>
        /// Walks the active physical list without removing anything, so the nodes stay linked and
        /// next need not be cached.
        /// </summary>
        protected void DetachAllActiveActorDamagePhysicals(){

            // As we are most probably parenting hierarchical physical instances to game world transforms we may need to repatriate instance hierarchy with the manager in a run time tear down or before domain reload in editor.
            
            if(activeDamagePhysicals != null)
            {
                BritetoActorDamagePhysical actorDamage;
                // Debug Removal data point.
                LinkedListNode<BritetoActorDamagePhysical> it = activeDamagePhysicals.First;
                while (it != null){
                    actorDamage = it.Value;
                
                    if(actorDamage.gameObject.transform.parent != damageActorPhysicalInstanceParent.transform)
                    {
                        actorDamage.gameObject.transform.SetParent(damageActorPhysicalInstanceParent.transform);
                        actorDamage.transform.localScale = Vector3.one;
                    }

                    it          = it.Next;
                }
            }
        }
        #endregion

        #region PoolQueue_callbacks

        // Physical Get is not reparenting and remains in world space, so that it is easier to reference by the game via the events that conveys it passed damage.
        private void DamagePhysicalGet(BritetoActorDamagePhysical actorDamage)
        {
            // Activation is enough because the instance is positioned and initialised afterwards
            // in DoDamagePhysical.
            actorDamage.gameObject.SetActive(true);
        }

        /// <summary>
        /// An instance may have been attached under another actor's body, so it is returned to the
        /// pool parent before being deactivated.
        /// </summary>
        private void DamagePhysicalPut(BritetoActorDamagePhysical actorDamage)
        {
            // The pool will be reparenting the instance when released.
            if (actorDamage.gameObject.transform.parent != damageActorPhysicalInstanceParent.transform)
            {
                actorDamage.gameObject.transform.SetParent(damageActorPhysicalInstanceParent.transform);
                // Undoes the localScale change SetParent makes when it keeps the world transform.
                actorDamage.transform.localScale = Vector3.one;
            }

            actorDamage.gameObject.SetActive(false);
        }

        private void DamageAoEGet(BritetoActorDamageAoE actorDamage)
        {
            actorDamage.gameObject.SetActive(true);
        }

        /// <summary>
        /// AoE instances are not reparented by this class, so putting one back only deactivates it.
        /// </summary>
        private void DamageAoEPut(BritetoActorDamageAoE actorDamage)
        {
            actorDamage.gameObject.SetActive(false);
        }



        #endregion

        #region Collision_response

        /// <summary>
        /// LinkedList.Remove(value) searches the list and removes the first node holding this
        /// instance, then the instance goes back to its pool.
        /// </summary>
        private void OnDamagePhysicalCompleted(BritetoActorDamage actorDamage)
        {
            BritetoActorDamagePhysical actorDamagePhysical = actorDamage as BritetoActorDamagePhysical;

            activeDamagePhysicals.Remove(actorDamagePhysical);
            damagePhysicalPoolQueue.Put(actorDamagePhysical);
        }

        /// <summary>
        /// AoE counterpart of the physical completion handler, using the AoE list and pool.
        /// </summary>
        private void OnDamageAoECompleted(BritetoActorDamage actorDamage)
        {
            BritetoActorDamageAoE actorDamageAoE = actorDamage as BritetoActorDamageAoE;

            activeDamageAoEs.Remove(actorDamageAoE);
            damageAoEPoolQueue.Put(actorDamageAoE);
        }

        #endregion

        #region Callback_response

        /// <summary>
        /// Records a hit against the victim for this frame, creating the victim's list the first
        /// time it appears. A second report whose damageData compares Equal to one already listed
        /// for the same victim is dropped. For example, one damage touching two colliders of the
        /// same victim in a frame yields one hit, which keeps the first collider.
        /// </summary>
        private void OnHitActor (BritetoActor actorVictim, DamageData damageData, Collider victimColliderHit)
        {
            // Is there an existing hit record for the victim?
            List<ActorVictimHitData> listActorVictimHitData     = null;
            if(actorVictimHitDictionary.TryGetValue(actorVictim, out listActorVictimHitData) == false)
            {
                listActorVictimHitData  = new List<ActorVictimHitData>();
                actorVictimHitDictionary.Add(actorVictim, listActorVictimHitData);
            }
            
            // The victim hit list should exist, so we could probably do away with the check below, but given the importance to ensure another victim hit is not duplicated, we make another check to make sure it is 
            // unique in the collection.
            Predicate <ActorVictimHitData> predExists = (ActorVictimHitData actorHitData) => {
                // Uniqueness is decided by DamageData.Equals alone; the collider plays no part.
                return actorHitData.damageData.Equals(damageData);
            };

            if(listActorVictimHitData != null && listActorVictimHitData.Exists(predExists) == false )
            {
                ActorVictimHitData actorVictimHitData = default(ActorVictimHitData);

                actorVictimHitData.damageData           = damageData;

                // May be null, as it is for direct damage, which has no collider.
                actorVictimHitData.colliderHit          = victimColliderHit;

                listActorVictimHitData.Add(actorVictimHitData);
            }
        }
        #endregion
    }
}
