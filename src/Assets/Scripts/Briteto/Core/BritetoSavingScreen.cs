using System.Collections;
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The indicator shown while the game saves. Show and Hide are yieldable fades of its CanvasGroup.
	/// </summary>
	public class BritetoSavingScreen : BritetoScreen
	{
		[Header("Saving Screen")]
		[SerializeField]
		private CanvasGroup fadeCanvasGroup;

		public Coroutine Show(float fadeDuration = BritetoScreenManager.DefaultFadeTime)
		{
			return StartCoroutine(ShowCoroutine(fadeDuration));
		}

		public Coroutine Hide(float fadeDuration = BritetoScreenManager.DefaultFadeTime)
		{
			return StartCoroutine(HideCoroutine(fadeDuration));
		}

		private IEnumerator ShowCoroutine(float fadeDuration)
		{
			Enable(true);
			yield return BritetoLoadingScreen.FadeCanvasGroup(this, fadeCanvasGroup, 0f, 1f, fadeDuration);
		}

		private IEnumerator HideCoroutine(float fadeDuration)
		{
			yield return BritetoLoadingScreen.FadeCanvasGroup(this, fadeCanvasGroup, 1f, 0f, fadeDuration);
			Disable(true);
		}
	}
}
