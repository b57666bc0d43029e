/*
 * Tracks timed status effects per owner object, drawing both the per-owner records and the effect
 * instances from fixed-size pools filled in Awake, and combines each owner's effect values into
 * one number per effect type. Awake indexes the definitions from the assigned sets by name hash;
 * AddStatusEffect looks up a definition and either refreshes an existing effect (Replace stack
 * mode) or appends a new pooled instance. Each update, automatic unless manualUpdateOnly is set or
 * driven through UpdateStatusEffects and UpdateStatusEffectsForOwner, ticks timers, drops finished
 * effects, rebuilds the accumulated values and returns empty or ownerless records to their pool.
 * Removals normally pass through OnRemoveStatusEffect, which raises the event and then pools the
 * instance. Value delegates registered by key reach definitions only when
 * InitialiseCalculateValueDelegates runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Briteto;

namespace Briteto.ContentLibrary
{
	//updates lifetime on all status effects as well as providing API to add and remove status effects
	//only one of these required in a scene
	public class BritetoStatusEffectManager : Singleton<BritetoStatusEffectManager>
	{
		//***** EVENT DELEGATES *****
		public delegate void OnAddStatusEffectDelegate(MonoBehaviour owner, StatusEffect statusEffect);
		/// <summary>
		/// Raised after a new pooled instance is appended for an owner; refreshing an existing
		/// Replace-mode effect does not raise it.
		/// </summary>
		public OnAddStatusEffectDelegate onAddStatusEffect;

		/// <summary>
		/// Listeners get the instance just before it returns to the pool, so they must not keep a
		/// reference; a later add may reuse it.
		/// </summary>
		public delegate void OnRemoveStatusEffectDelegate(MonoBehaviour owner, StatusEffect statusEffect);
		public OnRemoveStatusEffectDelegate onRemoveStatusEffect;

		/// <summary>
		/// When set, OnEnable skips the per-frame registration and effects only change when a
		/// caller passes its own step to UpdateStatusEffects or UpdateStatusEffectsForOwner.
		/// </summary>
		[Tooltip("If true the manager will NOT automatically update via its UpdateScript function. Useful if you want to step manager based on turns etc rather than time.")]
		[SerializeField] private bool manualUpdateOnly;
		
		[Tooltip("A list of sets of definitions that can be used by this StatusEffectManager")]
		[SerializeField] private List<StatusEffectDefinitions> statusEffectDefinitions;
		
		[Tooltip("The max number of StatusEffects that can be applied at one time globally\neg for 10 characters with 10 effects we need pool size of 100")]
		[SerializeField] private int statusEffectPoolSize;
		
		[Tooltip("The max number of objects that can have StatusEffects applied at one time globally\neg for 10 characters we need pool size of 10")]
		[SerializeField] private int statusEffectDataPoolSize;
		
		[Header("Debug")]
		public bool debugDraw;
		public bool debugDrawSelectedOnly = true;

		/// <summary>
		/// One record per owner that currently has, or just had, effects; records leave this
		/// dictionary only through FreeStatusEffectData.
		/// </summary>
		private Dictionary<MonoBehaviour, StatusEffectData> statusEffectDataDict = new Dictionary<MonoBehaviour, StatusEffectData>();
		/// <summary>
		/// Holds records found empty or ownerless while the dictionary is being enumerated; kept as
		/// a field and cleared after each pass so the list is reused.
		/// </summary>
		private List<StatusEffectData> statusEffectDataDeletionList = new List<StatusEffectData>();
		/// <summary>
		/// Keyed by the definition's name hash; the first definition added for a hash wins.
		/// </summary>
		private Dictionary<int, StatusEffectDefinition> definitionDict = new Dictionary<int, StatusEffectDefinition>();
		/// <summary>
		/// Keyed by the string a definition names as its ValueCalculationDelegateKey.
		/// </summary>
		private Dictionary<string, StatusEffectCalculateValueDelegate> calculateValueDelegates = new Dictionary<string, StatusEffectCalculateValueDelegate>();
		private PoolQueue<StatusEffectData> StatusEffectDataPool;
		private PoolQueue<StatusEffect> StatusEffectPool;


        protected override void Awake()
        {
            base.Awake();

			// Both pools are filled with new instances up front; once one is empty,
			// AddStatusEffect logs a warning and ignores the request.
			StatusEffectDataPool = new PoolQueue<StatusEffectData>(statusEffectDataPoolSize);
            for (int i = 0; i < statusEffectDataPoolSize; ++i)
            {
                StatusEffectDataPool.Put(new StatusEffectData());
            }

            StatusEffectPool = new PoolQueue<StatusEffect>(statusEffectPoolSize);
            for (int i = 0; i < statusEffectPoolSize; ++i)
            {
                StatusEffectPool.Put(new StatusEffect());
            }

			// Every definition of every assigned set is initialised and indexed here, so lookups
			// by hash work from Awake on.
			for (int listLoop = 0; listLoop < statusEffectDefinitions.Count; ++listLoop)
			{
				List<StatusEffectDefinition> list = statusEffectDefinitions[listLoop].StatusEffectDefinitionList;
				for (int defLoop = 0; defLoop < list.Count; ++defLoop)
				{
					AddStatusEffectDefinition(list[defLoop]);
				}
			}
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!manualUpdateOnly)
            {
                // Registration happens only in automatic mode, but OnDisable removes the
                // registration either way.
                BritetoBehaviourManager.AddUpdate(this, 1001);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            BritetoBehaviourManager.RemoveUpdate(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

			// Only the key lookup is cleared; delegates already linked into definitions stay where
			// they are.
			calculateValueDelegates.Clear();

			//clear delegates
			onAddStatusEffect = null;
            onRemoveStatusEffect = null;
        }

        public override void UpdateScript()
        {
            // Automatic mode steps with the frame's delta time; manual mode calls
            // UpdateStatusEffects directly with its own step.
            UpdateStatusEffects(Time.deltaTime);
        }

		//update should only be called from OnUpdate otherwise deltaTime variable may not be reliable
		public void UpdateStatusEffects(float deltaTime)
		{
			//loop through owners of statusEffects and update each one
            //and while looping we can also add to a deletion list
			using (Dictionary<MonoBehaviour, StatusEffectData>.Enumerator it = statusEffectDataDict.GetEnumerator())
			{
				while (it.MoveNext())
				{
                    StatusEffectData statusEffectData = it.Current.Value;
                    // Update drops finished effects, ticks timers and rebuilds this owner's
                    // accumulated values before the emptiness check below.
                    statusEffectData.Update(deltaTime);

                    //we can add things to the deletion list
                    if (statusEffectData.owner == null || statusEffectData.GetStatusEffectCount() == 0)
                    {
                        // Freeing here would remove from the dictionary during enumeration, which
                        // throws, so records are collected and freed after the loop.
                        statusEffectDataDeletionList.Add(statusEffectData);
                    }
				}
			}

            //we can now run through the deletion list
            //and free any elements in it from the data structures
            for (int i = 0; i < statusEffectDataDeletionList.Count; ++i)
            {
                // A record with a destroyed owner may still hold effects; FreeStatusEffectData
                // returns those to the pool without raising onRemoveStatusEffect.
                FreeStatusEffectData(statusEffectDataDeletionList[i]);
            }

            //clear the deletion list
            statusEffectDataDeletionList.Clear();

			if (debugDraw)
			{
				DebugDrawStatusEffects(debugDrawSelectedOnly);
			}
		}

		//Update the statuseffects for a specific owner
		public void UpdateStatusEffectsForOwner(MonoBehaviour owner, float deltaTime, bool canUpdateLifetime = true)
		{
			StatusEffectData statusEffectData = null;
			if (statusEffectDataDict.TryGetValue(owner, out statusEffectData))
			{
				// With canUpdateLifetime false, timers are not ticked and finished effects are not
				// removed; only the accumulated values are rebuilt.
				statusEffectData.Update(deltaTime, canUpdateLifetime);

				//if the owner no longer exists OR the stack is empty we may want to free the datastructure up for reuse elsewhere
				if (statusEffectData.owner == null || statusEffectData.GetStatusEffectCount() == 0)
				{
					// Freeing directly is fine here because nothing is enumerating the dictionary
					// at this point.
					FreeStatusEffectData(statusEffectData);
				}
			}

			if (debugDraw)
			{
				DebugDrawStatusEffects(debugDrawSelectedOnly);
			}
		}

		//forces accumulation but does not update times
		public void UpdateAccumulatedValue(MonoBehaviour owner, int statusEffectTypeHash, float deltaTime = 0.0f)
		{
            StatusEffectData statusEffectData = null;
            if (statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                // Only the given type's entry is recomputed; other types keep the values from the
                // last full update.
                statusEffectData.UpdateAccumulatedValue(statusEffectTypeHash, deltaTime);
            }
		}

		public bool GetAccumulatedValue(MonoBehaviour owner, int statusEffectTypeHash, out float value)
		{
			if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData data))
			{
				// The value is whatever the last Update or UpdateAccumulatedValue produced, so it
				// lags behind adds and removes until the next update; Scalar types read 1.
				if (data.accumulatedValues.TryGetValue(statusEffectTypeHash, out value))
				{
					return true;
				}
			}

			// An unknown owner and a type with no entry both give 0 and false.
			value = 0.0f;
			return false;
		}

		//---------- definitions -----------

		public void RegisterStatusEffectCalculateValueDelegate(string key, StatusEffectCalculateValueDelegate function)
		{
			if (calculateValueDelegates.ContainsKey(key))
            {
				Debug.LogWarningFormat("RegisterStatusEffectCalculateValueDelegate : delegate already registered for key {0}", key);
            }
			// A second registration for a key overwrites the first after the warning; definitions
			// pick it up only when InitialiseCalculateValueDelegates runs again.
			calculateValueDelegates[key] = function;
		}

		public void AddStatusEffectDefinition(StatusEffectDefinition def)
		{
			// Initialise runs even when the hash is already taken and the definition is then
			// discarded.
			def.Initialise();

            if (!definitionDict.ContainsKey(def.StatusEffectNameHash))
            {
                definitionDict.Add(def.StatusEffectNameHash, def);
			}
		}

		public StatusEffectDefinition GetStatusEffectDefinition(int statusEffectNameHash)
		{
            StatusEffectDefinition result = null;
			definitionDict.TryGetValue(statusEffectNameHash, out result);
			return result;
		}

		//---------- interface -----------

		public void AddStatusEffect(MonoBehaviour owner, string statusEffectName, System.Object instigator)
		{
			// The string overloads hash through HashString, so callers using the int overloads
			// must hash names the same way.
			int nameHash = HashString(statusEffectName);

            AddStatusEffect(owner, nameHash, instigator);
		}

		public void AddStatusEffect(MonoBehaviour owner, int statusEffectNameHash, System.Object instigator)
        {
            if (statusEffectDefinitions == null)
            {
                Debug.LogWarningFormat("{0} Has no StatusEffectDefinitions assigned", gameObject.name);
                return;
            }

            StatusEffectDefinition def = GetStatusEffectDefinition(statusEffectNameHash);
            if (def == null)
            {
                Debug.LogWarningFormat("{0} Has no definition for StatusEffectName {1}", gameObject.name, statusEffectNameHash);
                return;
            }


            StatusEffectData statusEffectData = null;
            if (!statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                // A new owner needs a record from the data pool; existing owners reuse theirs.
                if (StatusEffectDataPool.Items.Count <= 0)
                {
                    Debug.LogWarning("StatusEffectDataPool is empty, you may need to increase the pool size");
                    return;
                }

                statusEffectData = StatusEffectDataPool.Get();
                statusEffectData.owner = owner;
                // From here the owner is in the dictionary even if the add stops below; an empty
                // record is freed on the next update because its count is zero.
                statusEffectDataDict[owner] = statusEffectData;
            }

            StatusEffect statusEffect = null;
			// Replace mode keeps at most one instance per name: the first match gets its timer
			// reset to the full Duration and a new instigator, and no add event fires. Other modes
			// fall through and stack another instance.
			if (def.StackMode == StatusEffectStackMode.Replace)
			{
                statusEffect = statusEffectData.GetStatusEffect(statusEffectNameHash);
                if (statusEffect != null)
                {
                    statusEffect.Timer = def.Duration;
                    statusEffect.Instigator = instigator;
					return;
                }
            }

            if (StatusEffectPool.Items.Count <= 0)
            {
                Debug.LogWarning("StatusEffectPool is empty, you may need to increase the pool size");
                return;
            }
            statusEffect = StatusEffectPool.Get();
            // The pooled instance may have been used before; Initialise sets it up from the
            // definition and instigator.
            statusEffect.Initialise(def, instigator);
            // Effects are appended, so the list is in the order they were added.
            statusEffectData.statusEffectList.Add(statusEffect);
			OnAddStatusEffect(owner, statusEffect);
        }

		//removes the first StatusEffect with matching nameHash - first only returns the first found.
        public void RemoveStatusEffect(MonoBehaviour owner, string statusEffectName, bool firstOnly = true, System.Object instigator = null)
		{
			int nameHash = HashString(statusEffectName);

			RemoveStatusEffect(owner, nameHash, firstOnly, instigator);
        }

		public void RemoveStatusEffect(MonoBehaviour owner, int statusEffectNameHash, bool firstOnly = true, System.Object instigator = null)
		{
            StatusEffectData statusEffectData = null;
            if (!statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                return;
            }

            List<StatusEffect> statusEffectList = statusEffectData.statusEffectList;
            // Iterating backwards keeps the RemoveAt calls from shifting unvisited items, and
            // means firstOnly removes the most recently added match, not the oldest.
            for (int i = statusEffectList.Count - 1; i >= 0; --i)
            {
                StatusEffect statusEffect = statusEffectList[i];
                // A null instigator matches every instance; otherwise the instigator must be the
                // same reference, since both sides are typed object.
                if (statusEffect.StatusEffectNameHash == statusEffectNameHash && (instigator == null || instigator == statusEffect.Instigator))
                {
                    statusEffectList.RemoveAt(i);
                    OnRemoveStatusEffect(owner, statusEffect);
                    if (firstOnly)
                    {
                        // The early return skips the empty-record check below; a record left empty
                        // is freed on the next update.
                        return;
                    }
                }
            }

			// Freeing the now-empty record returns it to the data pool and drops the owner from
			// the dictionary.
			if (statusEffectData.GetStatusEffectCount() == 0)
			{
				FreeStatusEffectData(statusEffectData);
			}
		}

		/// <summary>
		/// Same as RemoveStatusEffect but matches on the effect type hash, so it can remove
		/// instances of several different names that share a type.
		/// </summary>
		public void RemoveStatusEffectOfType(MonoBehaviour owner, int statusEffectTypeHash, bool firstOnly = true, System.Object instigator = null)
		{
            StatusEffectData statusEffectData = null;
            if (!statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                return;
            }

            List<StatusEffect> statusEffectList = statusEffectData.statusEffectList;
            for (int i = statusEffectList.Count - 1; i >= 0; --i)
            {
                StatusEffect statusEffect = statusEffectList[i];
                if (statusEffect.StatusEffectTypeHash == statusEffectTypeHash && (instigator == null || instigator == statusEffect.Instigator))
                {
                    statusEffectList.RemoveAt(i);
                    OnRemoveStatusEffect(owner, statusEffect);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }

			if (statusEffectData.GetStatusEffectCount() == 0)
			{
				FreeStatusEffectData(statusEffectData);
			}
		}

		public void RemoveAllStatusEffects(MonoBehaviour owner, bool notifyOnRemove = true)
		{
            StatusEffectData statusEffectData = null;
            if (!statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                return;
            }

            List<StatusEffect> statusEffectList = statusEffectData.statusEffectList;
            for (int i = statusEffectList.Count - 1; i >= 0; --i)
            {
                StatusEffect statusEffect = statusEffectList[i];
				statusEffectList.RemoveAt(i);
				// Each instance is pooled after the optional notification; with notifyOnRemove
				// false listeners are not told.
				OnRemoveStatusEffect(owner, statusEffect, notifyOnRemove);
            }

			// The list is empty by now, so this only clears accumulated values, drops the
			// dictionary entry and pools the record.
			FreeStatusEffectData(statusEffectData);
		}

		public void RemoveAllStatusEffects()
		{
			// Keys are copied first because each RemoveAllStatusEffects(owner, false) call removes
			// that owner from the dictionary, which would break a live enumeration.
			List<MonoBehaviour> ownerList = new List<MonoBehaviour>(statusEffectDataDict.Count);
			using (Dictionary<MonoBehaviour, StatusEffectData>.KeyCollection.Enumerator it = statusEffectDataDict.Keys.GetEnumerator())
			{
				while (it.MoveNext())
				{
					ownerList.Add(it.Current);
				}
			}
			
			for (int loop = ownerList.Count - 1; loop >= 0; --loop)
			{
				// Bulk clearing does not raise onRemoveStatusEffect for any instance.
				RemoveAllStatusEffects(ownerList[loop], false);
			}
		}

        public bool HasStatusEffect(MonoBehaviour owner, int statusEffectNameHash)
        {
            StatusEffectData statusEffectData = null;
            if (!statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                return false;
            }

			// Matches on name hash; stacked instances of the same name still give true.
			if (statusEffectData.GetStatusEffect(statusEffectNameHash) != null)
			{
				return true;
			}

			return false;
        }

        public int GetStatusEffectCount(MonoBehaviour owner, int statusEffectNameHash)
        {
            if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData statusEffectData))
            {
                // Counts instances with this name hash, so a stacking effect added three times
                // gives 3.
                return statusEffectData.GetStatusEffectNameCount(statusEffectNameHash);
            }

            return 0;
        }

        public StatusEffect GetStatusEffect(MonoBehaviour owner, int statusEffectNameHash)
        {
            if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData statusEffectData))
            {
                // Returns the oldest instance with this name, since the record's list is in
                // insertion order.
                return statusEffectData.GetStatusEffect(statusEffectNameHash);
            }

            return null;
        }

        public bool HasStatusEffectOfType(MonoBehaviour owner, int statusEffectTypeHash)
        {
            StatusEffectData statusEffectData = null;
            if (!statusEffectDataDict.TryGetValue(owner, out statusEffectData))
            {
                return false;
            }

			return statusEffectData.HasStatusEffectOfType(statusEffectTypeHash);
		}

		//how many status effects of this type does the owner have given its unique hash
		public int GetStatusEffectTypeCount(MonoBehaviour owner, int statusEffectTypeHash)
		{
			if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData statusEffectData))
			{
				return statusEffectData.GetStatusEffectTypeCount(statusEffectTypeHash);
			}

			return 0;
		}

		//return the first instance of a certain status effect type
		public StatusEffect GetStatusEffectOfType(MonoBehaviour owner, int statusEffectTypeHash)
		{
            if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData statusEffectData))
            {
                return statusEffectData.GetStatusEffectOfType(statusEffectTypeHash);
            }

            return null;
        }

        public List<StatusEffect> GetStatusEffectList(MonoBehaviour owner)
        {
            if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData statusEffectData))
            {
                // This is the record's own list, not a copy; adding or removing through it skips
                // events and pooling, and the list is reused once the record is freed.
                return statusEffectData.statusEffectList;
            }

            return null;
        }

		//Call the UseCount method in StatusEffectData here for cleanliness
		public bool IncrementUseCountForStatusEffectOfType(MonoBehaviour owner, int statusEffectTypeHash)
		{
			if (statusEffectDataDict.TryGetValue(owner, out StatusEffectData statusEffectData))
			{
				// Returns true only if at least one instance of the type used up its count and was
				// removed.
				return statusEffectData.IncrementUseCountForStatusEffectOfType(statusEffectTypeHash);
			}

			return false;
		}

        //---------- support -----------

		protected virtual void OnAddStatusEffect(MonoBehaviour owner, StatusEffect statusEffect)
		{
			if (onAddStatusEffect != null)
			{
				onAddStatusEffect(owner, statusEffect);
			}
		}

		//notifies any listeners for the event
		protected virtual void OnRemoveStatusEffect(MonoBehaviour owner, StatusEffect statusEffect, bool shouldNotify = true)
		{
			if (shouldNotify && onRemoveStatusEffect != null)
			{
				onRemoveStatusEffect(owner, statusEffect);
			}

			// The event runs before the instance goes back to the pool, so listeners still see its
			// fields unchanged.
			FreeStatusEffect(statusEffect);
		}

		protected void FreeStatusEffect(StatusEffect statusEffect)
        {
            StatusEffectPool.Put(statusEffect);
		}

		protected void FreeStatusEffectData(StatusEffectData statusEffectData)
		{
			// The dictionary entry is removed before owner is cleared because owner is the key.
			statusEffectDataDict.Remove(statusEffectData.owner);

			statusEffectData.owner = null;
			statusEffectData.accumulatedValues.Clear(); //zero accumulation
			// Any effects still listed, for example when the owner was destroyed, go back to the
			// pool without raising the remove event.
			for (int i = 0; i < statusEffectData.statusEffectList.Count; ++i)
            {
                FreeStatusEffect(statusEffectData.statusEffectList[i]);
            }
			statusEffectData.statusEffectList.Clear();
			StatusEffectDataPool.Put(statusEffectData);
		}

        public void InitialiseCalculateValueDelegates()
        {
            //initialise all of the calculate value delegates - this just links any values at beforehand
            foreach(StatusEffectDefinition def in definitionDict.Values)
            {
                if (def.ValueCalculationMode == StatusEffectValueCalculationMode.Delegate)
                {
                    // A key with no registered delegate leaves the definition's delegate null, so
                    // this must run after every RegisterStatusEffectCalculateValueDelegate call it
                    // should pick up.
                    calculateValueDelegates.TryGetValue(def.ValueCalculationDelegateKey, out def.calculateValueDelegate);
				}
            }
        }

		public void DebugDrawStatusEffects(bool isSelectedOnly = true)
		{
			using (Dictionary<MonoBehaviour, StatusEffectData>.Enumerator it = statusEffectDataDict.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var pair = it.Current;
					StatusEffectData data = pair.Value;
					List<StatusEffect> list = data.statusEffectList;
					for (int loop = 0; loop < list.Count; ++loop)
					{
						StatusEffect se = list[loop];

						data.accumulatedValues.TryGetValue(se.Definition.StatusEffectTypeHash, out float accumulatedValue);
					}

					// With isSelectedOnly set, the loop stops after the first owner in the
					// dictionary.
					if (isSelectedOnly)
					{
						break;
					}
				}
			}
		}

        //---------- support -----------

        public static int HashString(string str)
        {
            return HashId.HashString(str, true);
		}

        //---------- internals -----------

		public class StatusEffectData
		{
			/// <summary>
			/// Pooled per owner; an empty list and a null owner mean the record is idle in the pool
			/// or about to be freed.
			/// </summary>
			public List<StatusEffect> statusEffectList = new List<StatusEffect>();
			/// <summary>
			/// Keyed by effect type hash, not name hash, so effects of different names with the
			/// same type fold into one value.
			/// </summary>
			public Dictionary<int, float> accumulatedValues = new Dictionary<int, float>();
			public MonoBehaviour owner;

			//just call this OnUpdate
			public void Update(float deltaTime, bool canUpdateLifetime = true)
			{
				// Values are rebuilt from scratch every pass, so effects removed since the last
				// pass stop contributing.
				accumulatedValues.Clear();
				// Backwards iteration lets RemoveStatusEffectAt drop items without skipping the
				// next one.
				for (int i = statusEffectList.Count - 1; i >= 0; --i)
				{
					StatusEffect statusEffect = statusEffectList[i];
					if (canUpdateLifetime)
					{
                        // Completion is checked before the timer is reduced, so an effect that
                        // runs out this pass still contributes once and is removed on the next
                        // pass.
                        if (statusEffect.IsComplete())
                        {
                            RemoveStatusEffectAt(i);
                            continue;
                        }
                        statusEffect.Timer -= deltaTime;
					}

					// Runs for every effect kept, whether or not lifetimes are being updated.
					AccumulateValue(statusEffect, deltaTime);
				}
			}

			public void UpdateAccumulatedValue(int statusEffectTypeHash, float deltaTime)
			{
				//remove the previously accumulated value for this type
				if (accumulatedValues.ContainsKey(statusEffectTypeHash))
				{
					// Dropping the old entry makes AccumulateValue re-seed it, so the type is
					// recomputed rather than added onto the previous total.
					accumulatedValues.Remove(statusEffectTypeHash);
				}

				//update the status effect of the given type with deltaTime but do not update the durations / remove them
				for (int i = statusEffectList.Count - 1; i >= 0; --i)
				{
					StatusEffect statusEffect = statusEffectList[i];
					if (statusEffect.StatusEffectTypeHash == statusEffectTypeHash)
					{
						AccumulateValue(statusEffect, deltaTime);
					}
				}
			}

			public StatusEffect GetStatusEffect(int statusEffectNameHash)
			{
                for (int i = 0; i < statusEffectList.Count; ++i)
                {
                    if (statusEffectList[i].StatusEffectNameHash == statusEffectNameHash)
                    {
                        return statusEffectList[i];
                    }
                }

                return null;
			}

			public int GetStatusEffectCount()
			{
				return statusEffectList.Count;
			}

			public int GetStatusEffectNameCount(int statusEffectNameHash)
			{
				int count = 0;

				for (int i = 0; i < statusEffectList.Count; ++i)
				{
					if (statusEffectList[i].StatusEffectNameHash == statusEffectNameHash)
					{
						++count;
					}
				}

                return count;
			}

			public bool HasStatusEffectOfType(int statusEffectTypeHash)
			{
				if (GetStatusEffectOfType(statusEffectTypeHash) != null)
				{
					return true;
				}

				return false;
			}

            //how many status effects of this type does the owner have given its unique hash
            public int GetStatusEffectTypeCount(int statusEffectTypeHash)
			{
				int count = 0;

                for (int i = 0; i < statusEffectList.Count; ++i)
                {
                    if (statusEffectList[i].StatusEffectTypeHash == statusEffectTypeHash)
                    {
                        ++count;
                    }
                }

                return count;
            }


			//we return once we find one because we do not know whether there are more or not
			public StatusEffect GetStatusEffectOfType(int statusEffectTypeHash)
			{
				for (int i = 0; i < statusEffectList.Count; ++i)
				{
					if (statusEffectList[i].StatusEffectTypeHash == statusEffectTypeHash)
					{
						return statusEffectList[i];
					}
				}

				return null;
			}
			//increments the use count of each effect of the given type and removes it once used up (used for consumable card effects)
			public bool IncrementUseCountForStatusEffectOfType(int statusEffectTypeHash)
			{
				int count = statusEffectList.Count;
				for (int i = count - 1; i >= 0; --i)
				{
					// A definition UseCount of zero or less means unlimited use; those effects are
					// skipped. Every matching limited instance is incremented, not just one.
					if (statusEffectList[i].StatusEffectTypeHash == statusEffectTypeHash && statusEffectList[i].Definition.UseCount > 0)
					{
						statusEffectList[i].UseCount++;
						// With a definition UseCount of 2, the first call raises the instance to 1
						// and keeps it; the second raises it to 2, removes it, and the method
						// returns true.
						if (statusEffectList[i].UseCount >= statusEffectList[i].Definition.UseCount)
						{
							RemoveStatusEffectAt(i);
						}
					}
				}

				// Comparing with the starting count tells whether any instance was used up and
				// removed during the loop.
				if (statusEffectList.Count < count)
				{
					return true;
				}

				return false;
			}


			protected void AccumulateValue(StatusEffect statusEffect, float deltaTime)
            {
                //calculate value
                float newValue = statusEffect.Definition.CalculateValue(owner, statusEffect, deltaTime);

                float accumulatedValue = 0;
                // A missing entry seeds the start value: 0 for Add (the default TryGetValue
                // leaves), 1 for Multiply, and the first effect's own value for Min and Max, so
                // the first comparison returns that value unchanged.
                if (!accumulatedValues.TryGetValue(statusEffect.StatusEffectTypeHash, out accumulatedValue))
				{
                    if (statusEffect.Definition.AccumulationMode == StatusEffectAccumulationMode.Multiply)
                    {
                        accumulatedValue = 1.0f;
                    }
                    else if (statusEffect.Definition.AccumulationMode == StatusEffectAccumulationMode.Min || statusEffect.Definition.AccumulationMode == StatusEffectAccumulationMode.Max)
                    {
                        accumulatedValue = newValue;
                    }
				}

                //calculate accumulation
                switch (statusEffect.Definition.AccumulationMode)
                {
                    // Scalar ignores the calculated value: any effect of the type sets the entry
                    // to 1, acting as a presence flag.
                    case StatusEffectAccumulationMode.Scalar:
                        accumulatedValues[statusEffect.StatusEffectTypeHash] = 1.0f;
                        break;
                    case StatusEffectAccumulationMode.Add:
                        // Two Add effects of one type with values 2 and 3 give 0 + 2 = 2, then 2 +
                        // 3 = 5.
                        accumulatedValues[statusEffect.StatusEffectTypeHash] = accumulatedValue + newValue;
                        break;
                    case StatusEffectAccumulationMode.Multiply:
                        // Multiply starts at 1, so values 1.5 and 2 give 1 × 1.5 = 1.5, then 1.5 ×
                        // 2 = 3.
                        accumulatedValues[statusEffect.StatusEffectTypeHash] = accumulatedValue * newValue;
                        break;
                    case StatusEffectAccumulationMode.Max:
                        accumulatedValues[statusEffect.StatusEffectTypeHash] = Mathf.Max(accumulatedValue, newValue);
                        break;
                    case StatusEffectAccumulationMode.Min:
                        // Values 5 then 3 seed 5, stay at min(5, 5) = 5, then become min(5, 3) =
                        // 3.
                        accumulatedValues[statusEffect.StatusEffectTypeHash] = Mathf.Min(accumulatedValue, newValue);
                        break;
                }
            }

            protected void RemoveStatusEffectAt(int i)
            {
                // Instance is the manager singleton, so removals from inside the record still
                // notify listeners and pool the instance, before it leaves the list.
                Instance.OnRemoveStatusEffect(owner, statusEffectList[i]);
                statusEffectList.RemoveAt(i);
            }
        }
	}

}
