/*
 * Opens and closes a content panel by animating one amount from 0 to 1 that drives both its
 * vertical scale and its CanvasGroup alpha. Open, Close and Toggle flip IsOpen at once and start
 * the animation. A new animation stops any running one and continues from the current alpha, so
 * reversing mid-way has no jump. Close listeners are told when closing begins, not when the panel
 * has finished shrinking.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A drop down whose content (e.g. a list of buttons made at run time) unfolds over 0.2 seconds; it tells
    /// its listeners when it closes.
    /// </summary>
    public class DropDownUpdated : BritetoBehaviour
    {
        private const float TransitionDuration = 0.2f;

        [SerializeField]
        private RectTransform contentRectTransform = null;
        [SerializeField]
        private CanvasGroup contentCanvasGroup = null;

        private Coroutine transitionCoroutine;

        public bool IsOpen { get; private set; }

        public event Action OnCloseCallback;

        protected RectTransform ContentRectTranform
        {
            get
            {
                return contentRectTransform;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Starts fully closed and hidden whatever the prefab was saved as, matching IsOpen
            // being false.
            SetOpenAmount(0f);
        }

        public void OpenDropDown()
        {
            if (!IsOpen)
            {
                IsOpen = true;
                StartTransition(1f);
            }
        }

        public void CloseDropDown()
        {
            if (IsOpen)
            {
                IsOpen = false;
                StartTransition(0f);
                OnCloseCallback?.Invoke();
            }
        }

        public void ToggleDropDown()
        {
            if (IsOpen)
            {
                CloseDropDown();
            }
            else
            {
                OpenDropDown();
            }
        }

        private void StartTransition(float target)
        {
            if (transitionCoroutine != null)
            {
                StopCoroutine(transitionCoroutine);
            }
            transitionCoroutine = StartCoroutine(Transition(target));
        }

        private IEnumerator Transition(float target)
        {
            float start = contentCanvasGroup.alpha;
            float time = 0f;
            // Always lasts the full duration, even from a part-open start: going from 0.5 toward
            // 0, after 0.1 seconds the amount is Lerp(0.5, 0, 0.5) = 0.25.
            while (time < TransitionDuration)
            {
                time += Time.deltaTime;
                SetOpenAmount(Mathf.Lerp(start, target, time / TransitionDuration));
                yield return null;
            }

            SetOpenAmount(target);
            transitionCoroutine = null;
        }

        private void SetOpenAmount(float amount)
        {
            Vector3 scale = contentRectTransform.localScale;
            scale.y = amount;
            contentRectTransform.localScale = scale;

            contentCanvasGroup.alpha = amount;
            // Input works only when fully open, yet raycasts are blocked while any part shows, so
            // a half-open panel takes clicks without acting on them.
            contentCanvasGroup.interactable = amount >= 1f;
            contentCanvasGroup.blocksRaycasts = amount > 0f;
        }
    }
}
