using System.Collections;
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The screen shown over a scene change. Show and Hide are yieldable: they fade the screen's CanvasGroup in and out.
	/// The screen manager calls LoadComplete once the new scene is ready and waits for CanHide before hiding it.
	/// </summary>
	public class BritetoLoadingScreen : BritetoScreen
	{
		public enum Type
		{
			None,
			Normal,
			NoFadeUp
		}

		[Header("Loading Screen")]
		[SerializeField]
		private CanvasGroup fadeCanvasGroup;

		[SerializeField]
		[Tooltip("The least time the loading screen stays up, so that it does not flash")]
		private float minimumShowTime = 0.5f;

		private bool isLoadComplete;
		private float showTime;

		public bool IsShowing { get; private set; }

		public bool CanHide
		{
			get
			{
				return isLoadComplete && Time.unscaledTime - showTime >= minimumShowTime;
			}
		}

		public Coroutine Show(Type type, float fadeDuration = BritetoScreenManager.DefaultFadeTime)
		{
			return StartCoroutine(ShowCoroutine(type, fadeDuration));
		}

		public Coroutine Hide(Type type, float fadeDuration = BritetoScreenManager.DefaultFadeTime)
		{
			return StartCoroutine(HideCoroutine(fadeDuration));
		}

		public void LoadComplete()
		{
			isLoadComplete = true;
		}

		private IEnumerator ShowCoroutine(Type type, float fadeDuration)
		{
			if (IsShowing || type == Type.None)
			{
				yield break;
			}

			IsShowing = true;
			isLoadComplete = false;
			showTime = Time.unscaledTime;

			Enable(true);
			yield return FadeCanvasGroup(this, fadeCanvasGroup, 0f, 1f, fadeDuration);
		}

		private IEnumerator HideCoroutine(float fadeDuration)
		{
			if (!IsShowing)
			{
				yield break;
			}

			yield return FadeCanvasGroup(this, fadeCanvasGroup, 1f, 0f, fadeDuration);
			Disable(true);

			IsShowing = false;
		}

		/// <summary>
		/// Fades a CanvasGroup's alpha in unscaled time (the game may be paused while loading).
		/// </summary>
		public static IEnumerator FadeCanvasGroup(MonoBehaviour owner, CanvasGroup canvasGroup, float fromAlpha, float toAlpha, float fadeDuration)
		{
			if (canvasGroup == null)
			{
				yield break;
			}

			canvasGroup.alpha = fromAlpha;
			if (fadeDuration > 0f)
			{
				yield return TransitionManager.StartTransitionUnscaled(owner,
					alpha => canvasGroup.alpha = (float)alpha,
					new object[] { fromAlpha, toAlpha },
					fadeDuration,
					TransitionManager.TransitionSmooth,
					1,
					0f,
					null);
			}

			canvasGroup.alpha = toAlpha;
		}
	}
}
