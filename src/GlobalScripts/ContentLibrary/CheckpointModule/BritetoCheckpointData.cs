using UnityEngine;

namespace Briteto.ContentLibrary.CheckpointModule
{
	/// <summary>
	/// Collection of data to be used in conjunction with the BritetoCheckpointManager.
	/// </summary>
	[System.Serializable]
	public class BritetoCheckpointData
	{
		/// <summary>
		/// The position of this checkpoint.
		/// </summary>
		public Vector3 cachedPosition;

		/// <summary>
		/// The rotation of this checkpoint.
		/// </summary>
		public Quaternion cachedRotation;

		/// <summary>
		/// Function delegate that will be executed when the checkpoint updates.
		/// </summary>
		private FunctionDelegate updateCheckpointDelegate;

		/// <summary>
		/// Function delegate that will be executed when the checkpoint reverts.
		/// </summary>
		private FunctionDelegate revertToCheckpointDelegate;
		
		/// <summary>
		/// Use this function to register a checkpoint with update and revert delegates.
		/// </summary>
		/// <param name="update">Function delegate that will be executed when the checkpoint updates.</param>
		/// <param name="revert">Function delegate that will be executed when the checkpoint reverts.</param>
		public virtual void RegisterDelegates(FunctionDelegate update, FunctionDelegate revert)
		{
			updateCheckpointDelegate = update;
			revertToCheckpointDelegate = revert;
		}

		/// <summary>
		/// Remove all the registered delegates for this checkpoint.
		/// </summary>
		protected void UnregisterDelegates()
		{
			updateCheckpointDelegate = null;
			revertToCheckpointDelegate = null;
		}

		/// <summary>
		/// Called by <seealso cref="BritetoCheckpointManager.UpdateCheckpointData"/> and will save the checkpoint.
		/// </summary>
		public virtual void UpdateCheckpointData()
		{
			if (updateCheckpointDelegate != null)
			{
				updateCheckpointDelegate();
			}
		}

		/// <summary>
		/// Called by <seealso cref="BritetoCheckpointManager.RevertToCheckpointData"/> and will revert to the checkpoint if it has been established by the manager.
		/// </summary>
		public virtual void RevertToCheckpointData()
		{
			if (revertToCheckpointDelegate != null)
			{
				revertToCheckpointDelegate();
			}
		}

		public delegate void FunctionDelegate();
	}
}
