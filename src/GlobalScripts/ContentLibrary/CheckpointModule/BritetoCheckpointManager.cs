/*
 * Keeps two separate registries of checkpoint data objects keyed by int: one for GUID hashes and
 * one for name hashes. Registering gives a data object its update and revert delegates and runs
 * the update delegate at once, so the object holds its current state from the start.
 * UpdateCheckpointData and RevertToCheckpointData call every registered object, the GUID map first
 * and then the name-hash map, and then raise the matching event. Awake must run before any
 * registration, because the dictionaries are created there.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Briteto.ContentLibrary.CheckpointModule
{
	/// <summary>
	/// Coordination for checkpoint data.
	/// </summary>
	public class BritetoCheckpointManager : Singleton<BritetoCheckpointManager>
	{
		/// <summary>
		/// Dictionary of data we can manipulate to and from.
		/// </summary>
		private Dictionary<int, BritetoCheckpointData> GUIDToCheckpointData;
		/// <summary>
		/// Separate key space from the GUID map, so the same int can be registered once in each.
		/// </summary>
		private Dictionary<int, BritetoCheckpointData> NameHashToCheckpointData;

		protected override void Awake()
		{
			base.Awake();

			GUIDToCheckpointData = new Dictionary<int, BritetoCheckpointData>();
			NameHashToCheckpointData = new Dictionary<int, BritetoCheckpointData>();
		}

		/// <summary>
		/// Only the manager's references are dropped; the data objects keep their delegates. After
		/// this, the same keys can be registered again.
		/// </summary>
		public void ClearCheckpointData()
		{
			GUIDToCheckpointData.Clear();
			NameHashToCheckpointData.Clear();
		}

		public bool RegisterCheckpointData(int hash, BritetoCheckpointData checkpointData, BritetoCheckpointData.FunctionDelegate updateCheckpointDelegate, BritetoCheckpointData.FunctionDelegate revertToCheckpointDelegate)
		{
			if(hash == 0)
			{
				Debug.LogError("Attempting to register an object with GUID 0 with CheckpointManager");
				return false;
			}
			
			// The duplicate check runs before RegisterDelegates, so a rejected call leaves both
			// the stored entry and the passed-in object unchanged.
			if (GUIDToCheckpointData.ContainsKey(hash))
			{
				Debug.LogError("GUID hash " + hash.ToString() + " already registered with CheckpointManager");
				return false;
			}

			checkpointData.RegisterDelegates(updateCheckpointDelegate, revertToCheckpointDelegate);
			GUIDToCheckpointData.Add(hash, checkpointData);
			// The update delegate is called directly, so it must not be null; if it is, the entry
			// has already been added when the call throws.
			updateCheckpointDelegate();
			return true;
		}

		public bool RegisterCheckpointDataUsingNameHash(int hash, BritetoCheckpointData checkpointData, BritetoCheckpointData.FunctionDelegate updateCheckpointDelegate, BritetoCheckpointData.FunctionDelegate revertToCheckpointDelegate)
		{
			// Unlike the GUID path, a hash of zero is accepted here.
			if (NameHashToCheckpointData.ContainsKey(hash))
			{
				Debug.LogError("GUID hash " + hash.ToString() + " already registered with CheckpointManager");
				return false;
			}

			checkpointData.RegisterDelegates(updateCheckpointDelegate, revertToCheckpointDelegate);
			NameHashToCheckpointData.Add(hash, checkpointData);
			updateCheckpointDelegate();
			return true;
		}

		public void UpdateCheckpointData()
		{
			if (CanUpdateCheckpointData())
			{
				// A delegate that registers or clears data during this loop changes the dictionary
				// mid-enumeration, which makes MoveNext throw InvalidOperationException.
				var enumGUID = GUIDToCheckpointData.GetEnumerator();
				while (enumGUID.MoveNext())
				{
					enumGUID.Current.Value.UpdateCheckpointData();
				}

				var enumNameHash = NameHashToCheckpointData.GetEnumerator();
				while (enumNameHash.MoveNext())
				{
					enumNameHash.Current.Value.UpdateCheckpointData();
				}

				if (OnUpdateCheckpointDataEvent != null)
					OnUpdateCheckpointDataEvent(this);
			}
		}

		public void RevertToCheckpointData()
		{
			if (CanRevertToCheckpointData())
			{
				var enumGUID = GUIDToCheckpointData.GetEnumerator();
				while (enumGUID.MoveNext())
				{
					enumGUID.Current.Value.RevertToCheckpointData();
				}

				var enumNameHash = NameHashToCheckpointData.GetEnumerator();
				while (enumNameHash.MoveNext())
				{
					enumNameHash.Current.Value.RevertToCheckpointData();
				}

				if (OnRevertToCheckpointDataEvent != null)
					OnRevertToCheckpointDataEvent(this);
			}
		}

		/// <summary>
		/// Virtual gate: an override that returns false skips the whole pass, including the event.
		/// </summary>
		public virtual bool CanUpdateCheckpointData()
		{
			return true;
		}

		public virtual bool CanRevertToCheckpointData()
		{
			return true;
		}

		public event System.Action<BritetoBehaviour> OnUpdateCheckpointDataEvent;
		public event System.Action<BritetoBehaviour> OnRevertToCheckpointDataEvent;
	}
}
