using UnityEngine;
using Briteto.ContentLibrary.InputModule;

namespace Briteto.ContentLibrary
{
	public enum ProjectileState
	{
		NotFired,
		Fired,
		Exploded,
		Finished
	}

	public enum ProjectileInputBitTypes
	{
		FireProjectile,
		Explode,
		Finish,
		StopEffects
	}

	/// <summary>
	/// The brain sets a bit for each request, the body reads and clears it when it acts on it
	/// </summary>
	public class ProjectileInputController : BritetoInputController
	{
		public Vector3 spawnPosition;
		public Quaternion spawnRotation;
		public Vector3 spawnVelocity;
		public Vector3 spawnAngularVelocity;

		private int inputBits;

		public void SetInputBit( int bit )
		{
			inputBits |= 1 << bit;
		}

		public bool GetInputBit( int bit )
		{
			return ( inputBits & ( 1 << bit ) ) != 0;
		}

		public void ClearInputBit( int bit )
		{
			inputBits &= ~( 1 << bit );
		}
	}
}
