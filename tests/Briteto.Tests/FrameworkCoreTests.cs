/*
 * Steps core engine pieces frame by frame through EngineTest's Frames helper and checks what they
 * record. The pieces are BritetoBehaviourManager's ordered updates and pause stack, the Singleton
 * first-instance rule, coroutine waits, value transitions, and the state machine's
 * exit-before-enter order. Recorder and Waiter write into lists that the asserts read back.
 * Recorder.Log is static and shared across tests, so it is cleared before each check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Briteto.Tests
{
	public class FrameworkCoreTests : EngineTest
	{
		public class Recorder : BritetoBehaviour
		{
			public static readonly List<string> Log = new List<string>();
			/// <summary>
			/// Each update logs the GameObject's name, so the log shows the order in which updates
			/// ran.
			/// </summary>
			public override void UpdateScript() => Log.Add(name);
		}

		public class Only : Singleton<Only> { }

		static Recorder Add(string name, int order)
		{
			var recorder = new GameObject(name).AddComponent<Recorder>();
			BritetoBehaviourManager.AddUpdate(recorder, order);
			return recorder;
		}

		[Fact]
		public void ManagerUpdatesInOrderAndSkipsPausedBehaviours()
		{
			new GameObject("Managers").AddComponent<BritetoBehaviourManager>();
			Recorder.Log.Clear();
			// Lower order values update first, and equal orders keep the order they were added in,
			// so first runs before second and both run before late.
			Add("late", 2000);
			Add("first", 1000);
			var second = Add("second", 1000);
			Frames(1);
			Assert.Equal(new[] { "first", "second", "late" }, Recorder.Log);

			// While type 3 is paused, no recorded behaviour updates at all.
			BritetoBehaviourManager.SetPaused(true, 3);
			Recorder.Log.Clear();
			Frames(2);
			Assert.Empty(Recorder.Log);
			Assert.True(BritetoBehaviourManager.IsPausedForType(3));
			Assert.False(BritetoBehaviourManager.IsPausedForType(4));

			// Unpausing type 4 still leaves the manager paused until ResetPauseStack clears the
			// stack.
			BritetoBehaviourManager.SetPaused(false, 4);
			Assert.True(BritetoBehaviourManager.IsPaused());
			BritetoBehaviourManager.ResetPauseStack();
			BritetoBehaviourManager.RemoveUpdate(second);
			Frames(1);
			Assert.Equal(new[] { "first", "late" }, Recorder.Log);
		}

		[Fact]
		public void SingletonKeepsTheFirstInstanceUntilItIsDestroyed()
		{
			Assert.Null(Only.Instance);
			var first = new GameObject("first").AddComponent<Only>();
			var second = new GameObject("second").AddComponent<Only>();
			Frames(1);
			Assert.Same(first, Only.Instance);
			// The second Only is destroyed and the first stays as Instance; Unity's overloaded ==
			// reports the destroyed component as null.
			Assert.True(second == null);

			Object.Destroy(first.gameObject);
			Frames(1);
			Assert.True(Only.Instance == null);
		}

		public class Waiter : MonoBehaviour
		{
			public readonly List<int> Frames = new List<int>();
			public bool Go;

			public IEnumerator Wait()
			{
				yield return new WaitForSeconds(0.5f);
				Frames.Add(Time.frameCount);
				yield return new WaitUntil(() => Go);
				Frames.Add(Time.frameCount);
				yield return StartCoroutine(Nested());
				Frames.Add(Time.frameCount);
			}

			IEnumerator Nested()
			{
				yield return null;
				yield return null;
			}
		}

		[Fact]
		public void CoroutineWaitsFollowTheFrameStepper()
		{
			var waiter = new GameObject("waiter").AddComponent<Waiter>();
			waiter.StartCoroutine(waiter.Wait());
			// Half a second elapses after about 30 stepped frames, so nothing is logged after 29
			// frames and one entry appears by frame 31.
			Frames(29);
			Assert.Empty(waiter.Frames);
			Frames(2);
			Assert.Single(waiter.Frames);
			int waited = waiter.Frames[0];
			Frames(5);
			Assert.Single(waiter.Frames);
			waiter.Go = true;
			Frames(1);
			Assert.Equal(2, waiter.Frames.Count);
			Frames(3);
			// The nested coroutine yields twice, so the last entry lands two or three frames after
			// Go was seen.
			Assert.InRange(waiter.Frames[2], waiter.Frames[1] + 2, waiter.Frames[1] + 3);
			Assert.InRange(waited, 30, 32);
		}

		[Fact]
		public void TransitionReachesItsEndValueAndCallsBack()
		{
			var values = new List<float>();
			bool ended = false;
			var owner = new GameObject("owner").AddComponent<Waiter>();
			// The transition runs from 0 to 10 over 0.5 s; 40 frames is past its end, so the last
			// value is exactly 10 and the values never decrease.
			TransitionManager.StartTransition(owner, v => values.Add((float)v), 0f, 10f, 0.5f, TransitionManager.TransitionSmooth, onTransitionEnd: () => ended = true);
			Frames(40);
			Assert.True(ended);
			Assert.Equal(10f, values[values.Count - 1]);
			for (int i = 1; i < values.Count; i++)
				Assert.True(values[i] >= values[i - 1]);

			var colours = new List<Color>();
			// A three-colour transition over 0.2 s ends on the last key, red.
			TransitionManager.StartTransition(owner, v => colours.Add((Color)v), new object[] { Color.black, Color.white, Color.red }, 0.2f);
			Frames(20);
			Assert.True(colours[colours.Count - 1] == Color.red);
		}

		[Fact]
		public void StateMachineExitsBeforeEntering()
		{
			var log = new List<string>();
			State idle = new State(m => log.Add("enter idle"), null, m => log.Add("exit idle"));
			State run = null;
			run = new State(m => log.Add("enter run"), m => log.Add("update run"), m => log.Add("exit run"));
			// Constructing the machine enters idle. A repeat ChangeState to the current state does
			// nothing unless the second argument is true, in which case run is exited and
			// re-entered.
			var machine = new StateMachine(idle);
			machine.ChangeState(run);
			machine.Update();
			machine.ChangeState(run);
			machine.ChangeState(run, true);
			Assert.Equal(new[] { "enter idle", "exit idle", "enter run", "update run", "exit run", "enter run" }, log);
		}
	}
}
