using System;
using UnityEngine;

namespace Briteto
{
    public static class CanvasGroupExtensions
    {
        /// <summary>
        /// Shows and enables the group, or hides and disables it.
        /// </summary>
        public static void SetCanvasActive(this CanvasGroup canvasGroup, bool active)
        {
            canvasGroup.alpha = active ? 1f : 0f;
            canvasGroup.interactable = active;
            canvasGroup.blocksRaycasts = active;
        }

        /// <summary>
        /// Shows or hides the group, leaving whether it is interactable as it is.
        /// </summary>
        public static void SetCanvasVisible(this CanvasGroup canvasGroup, bool visible)
        {
            canvasGroup.alpha = visible ? 1f : 0f;
        }

        /// <summary>
        /// As SetCanvasActive, fading the alpha over the duration.
        /// </summary>
        public static Coroutine SetCanvasActiveOverTime(this CanvasGroup canvasGroup, bool active, float duration = 0.2f, float delay = 0f, Action onStart = null, Action onComplete = null)
        {
            canvasGroup.interactable = active;
            canvasGroup.blocksRaycasts = active;
            return canvasGroup.SetCanvasAlphaOverTime(canvasGroup.alpha, active ? 1f : 0f, duration, delay, onStart, onComplete);
        }

        public static Coroutine SetCanvasAlphaOverTime(this CanvasGroup canvasGroup, float fromAlpha, float toAlpha, float duration, float delay = 0f, Action onStart = null, Action onComplete = null)
        {
            return TransitionManager.StartTransition(alpha => canvasGroup.alpha = (float)alpha, TransitionManager.Range(fromAlpha, toAlpha), duration,
                TransitionManager.TransitionSmooth, 1, delay, onComplete, onStart);
        }
    }
}
