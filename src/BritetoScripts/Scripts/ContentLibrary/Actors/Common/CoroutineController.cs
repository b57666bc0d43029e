/*
 * Wraps a function that returns an IEnumerator in an outer loop run on a caller-supplied
 * MonoBehaviour, stepping the inner routine itself so that State can pause, resume or stop it
 * between steps. Each StartCoroutine call builds a fresh routine from the function, and
 * OnFinishCallback fires only when the routine runs out, not after Stop.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Briteto
{
	public enum CoroutineState
	{
		Ready,
		Running,
		Paused,
		Stopped,
		Finished
	}

	/// <summary>
	/// Runs a coroutine function on a MonoBehaviour so that it can be paused, resumed and stopped, and tells when it finishes.
	/// </summary>
	public class CoroutineController
	{
		public delegate IEnumerator CoroutineFunction();

		public CoroutineState State { get; private set; }

		public Action<CoroutineController> OnFinishCallback;

		private readonly CoroutineFunction function;
		/// <summary>
		/// Counts starts, and each Run keeps the id it began with, so a restart makes any older
		/// loop see a mismatch and end at its next step.
		/// </summary>
		private int runId;

		public CoroutineController( CoroutineFunction function )
		{
			this.function = function;
			State = CoroutineState.Ready;
		}

		public Coroutine StartCoroutine( MonoBehaviour owner )
		{
			State = CoroutineState.Running;
			return owner.StartCoroutine( Run( function(), ++runId ) );
		}

		public void Pause()
		{
			if( State == CoroutineState.Running )
			{
				State = CoroutineState.Paused;
			}
		}

		public void Resume()
		{
			if( State == CoroutineState.Paused )
			{
				State = CoroutineState.Running;
			}
		}

		public void Stop()
		{
			if( State == CoroutineState.Running || State == CoroutineState.Paused )
			{
				State = CoroutineState.Stopped;
			}
		}

		private IEnumerator Run( IEnumerator routine, int id )
		{
			while( id == runId && State != CoroutineState.Stopped )
			{
				// Pausing acts only between steps: a wait the inner routine has already yielded
				// still runs out before State is checked again.
				if( State == CoroutineState.Paused )
				{
					yield return null;
				}
				else if( routine.MoveNext() )
				{
					yield return routine.Current;
				}
				else
				{
					State = CoroutineState.Finished;
					OnFinishCallback?.Invoke( this );
					yield break;
				}
			}
		}
	}
}
