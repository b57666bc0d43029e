/*
 * Runs tweens as coroutines. Each frame, Run passes Evaluate's value for the elapsed fraction to
 * the caller's setter, then ends on the final keyframe value. Tweens started without an owner run
 * on one shared controller object, which is created on first use and kept across scene loads. Each
 * started coroutine is recorded against its owner so that StopTransition can stop it on that same
 * MonoBehaviour. The easing methods map 0 to 0 and 1 to 1 and shape the steps between keyframes.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Coroutine tweens: passes the value eased between keyframes (float, Vector2, Vector3 or Color) to a setter
	/// each frame over the duration, on the owner given or on a shared TransitionController.
	/// </summary>
	public static class TransitionManager
	{
		private static TransitionController controller;
		/// <summary>
		/// Maps each coroutine to the MonoBehaviour that started it, so StopTransition reaches the
		/// right owner. The keys are held weakly, so finished coroutines do not keep entries alive.
		/// </summary>
		private static readonly ConditionalWeakTable<Coroutine, MonoBehaviour> owners = new ConditionalWeakTable<Coroutine, MonoBehaviour>();

		#region Easing
		public static float TransitionLinear(float t)
		{
			return t;
		}

		public static float TransitionSmooth(float t)
		{
			// Smoothstep, which gives 0.5 for t = 0.5 and 0.15625 for t = 0.25.
			return t * t * (3f - 2f * t);
		}

		public static float TransitionSquared(float t)
		{
			return t * t;
		}

		public static float TransitionSquareRoot(float t)
		{
			return Mathf.Sqrt(t);
		}

		public static float TransitionExponential(float t)
		{
			// Gives 1 for t = 1 and 0.03125 for t = 0.5. At t = 0 the formula would give about
			// 0.001, so it returns exactly 0 there.
			return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
		}
		#endregion Easing

		/// <summary>
		/// Packs two values as a two-keyframe array for the from/to overloads.
		/// </summary>
		public static object[] Range(object from, object to)
		{
			return new object[] { from, to };
		}

		/// <summary>
		/// Only the keyframe overloads take an onStart callback.
		/// </summary>
		public static Coroutine StartTransition(Action<object> setter, object[] keyframes, float duration, Func<float, float> EasingMethod = null, int loopCount = 1, float delay = 0f, Action onTransitionEnd = null, Action onStart = null)
		{
			return Begin(Controller, setter, keyframes, duration, EasingMethod, loopCount, delay, onTransitionEnd, onStart, false);
		}

		public static Coroutine StartTransition(MonoBehaviour owner, Action<object> setter, object[] keyframes, float duration, Func<float, float> EasingMethod = null, int loopCount = 1, float delay = 0f, Action onTransitionEnd = null, Action onStart = null)
		{
			return Begin(owner, setter, keyframes, duration, EasingMethod, loopCount, delay, onTransitionEnd, onStart, false);
		}

		public static Coroutine StartTransition(Action<object> setter, object from, object to, float duration, Func<float, float> EasingMethod = null, int loopCount = 1, float delay = 0f, Action onTransitionEnd = null)
		{
			return Begin(Controller, setter, Range(from, to), duration, EasingMethod, loopCount, delay, onTransitionEnd, null, false);
		}

		public static Coroutine StartTransition(MonoBehaviour owner, Action<object> setter, object from, object to, float duration, Func<float, float> EasingMethod = null, int loopCount = 1, float delay = 0f, Action onTransitionEnd = null)
		{
			return Begin(owner, setter, Range(from, to), duration, EasingMethod, loopCount, delay, onTransitionEnd, null, false);
		}

		/// <summary>
		/// As StartTransition, timed by unscaled time so that it runs while the time scale is zero.
		/// </summary>
		public static Coroutine StartTransitionUnscaled(MonoBehaviour owner, Action<object> setter, object[] keyframes, float duration, Func<float, float> EasingMethod = null, int loopCount = 1, float delay = 0f, Action onTransitionEnd = null)
		{
			return Begin(owner, setter, keyframes, duration, EasingMethod, loopCount, delay, onTransitionEnd, null, true);
		}

		/// <summary>
		/// Does nothing for a null coroutine, one not started here, or one whose owner has been
		/// destroyed.
		/// </summary>
		public static void StopTransition(Coroutine transition)
		{
			if (transition != null && owners.TryGetValue(transition, out MonoBehaviour owner) && owner != null)
			{
				owner.StopCoroutine(transition);
			}
		}

		private static MonoBehaviour Controller
		{
			get
			{
				// Unity's null check also covers a destroyed controller, so a new one is created
				// in that case.
				if (controller == null)
				{
					GameObject go = new GameObject(typeof(TransitionManager).Name);
					UnityEngine.Object.DontDestroyOnLoad(go);
					controller = go.AddComponent<TransitionController>();
				}
				return controller;
			}
		}

		private static Coroutine Begin(MonoBehaviour owner, Action<object> setter, object[] keyframes, float duration, Func<float, float> easing, int loopCount, float delay, Action onTransitionEnd, Action onStart, bool unscaled)
		{
			Coroutine coroutine = owner.StartCoroutine(Run(setter, keyframes, duration, easing, loopCount, delay, onTransitionEnd, onStart, unscaled));
			// Only a non-null coroutine is recorded, because StartCoroutine may return null.
			if (coroutine != null)
			{
				owners.AddOrUpdate(coroutine, owner);
			}
			return coroutine;
		}

		private static IEnumerator Run(Action<object> setter, object[] keyframes, float duration, Func<float, float> easing, int loopCount, float delay, Action onTransitionEnd, Action onStart, bool unscaled)
		{
			// The delay is measured on the same clock, scaled or unscaled, as the tween itself.
			float startTime = unscaled ? Time.unscaledTime : Time.time;
			while ((unscaled ? Time.unscaledTime : Time.time) - startTime < delay)
			{
				yield return null;
			}

			if (onStart != null)
			{
				onStart();
			}

			// Each loop restarts from the first keyframe with a fresh start time. With loopCount 0
			// or less no value is set, but onTransitionEnd still fires.
			for (int loop = 0; loop < loopCount; loop++)
			{
				startTime = unscaled ? Time.unscaledTime : Time.time;
				float elapsed = 0f;
				while (elapsed < duration)
				{
					// The first frame of each loop passes elapsed = 0, so it sets the first
					// keyframe value.
					setter(Evaluate(keyframes, elapsed / duration, easing));
					yield return null;
					elapsed = (unscaled ? Time.unscaledTime : Time.time) - startTime;
				}
				// The last frame usually stops short of the full duration, so the end value is set
				// exactly. With a zero duration this is the only value set.
				setter(Evaluate(keyframes, 1f, easing));
			}

			if (onTransitionEnd != null)
			{
				onTransitionEnd();
			}
		}

		/// <summary>
		/// The value at t (0 to 1) across the keyframes, each step between two keyframes eased on its own.
		/// </summary>
		private static object Evaluate(object[] keyframes, float t, Func<float, float> easing)
		{
			if (keyframes.Length == 1)
			{
				return keyframes[0];
			}

			// Maps t onto keyframe segments. For example, with keyframes 0, 10 and 20, t = 0.75
			// gives position 1.5, index 1 and step 0.5, so the result is 15.
			float position = Mathf.Clamp01(t) * (keyframes.Length - 1);
			// At t = 1 the position equals the last index, so the index is capped to keep a next
			// keyframe. For the example above, index becomes 1 with step 1, giving 20.
			int index = Mathf.Min((int)position, keyframes.Length - 2);
			float step = position - index;
			if (easing != null)
			{
				step = easing(step);
			}

			object from = keyframes[index];
			object to = keyframes[index + 1];
			// The type is taken from the earlier keyframe, and the next keyframe must cast to the
			// same type.
			if (from is Vector2 fromVector2)
			{
				return Vector2.Lerp(fromVector2, (Vector2)to, step);
			}
			if (from is Vector3 fromVector3)
			{
				return Vector3.Lerp(fromVector3, (Vector3)to, step);
			}
			if (from is Color fromColor)
			{
				return Color.Lerp(fromColor, (Color)to, step);
			}
			// Any other value is converted to float, so int or double keyframes also ease.
			return Mathf.Lerp(Convert.ToSingle(from), Convert.ToSingle(to), step);
		}
	}
}
