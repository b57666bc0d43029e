/*
 * Shows and hides a view by enabling its canvases and sliding a RectTransform's anchors in from,
 * or out to, the left. EnableView turns the canvases on before the slide-in. DisableView blocks
 * raycasts at once and disables the canvases only in OnDeactivated, after the slide-out finishes.
 * Awake puts the view into its start state instantly according to startDisabled.
 */
using System;
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class RacingView : BritetoBehaviour
    {
        [Header("View Scene Objects")]
        [SerializeField] private Canvas canvas = default;
        [SerializeField] private CanvasGroup canvasGroup = default;
        [SerializeField] private RectTransform transitionRectTransform = default;
        [SerializeField] private Canvas[] subCanvases = default;

        [SerializeField] private bool startDisabled = true;

        /// <summary>
        /// Starts false, so the EnableView(true) call in Awake passes its guard.
        /// </summary>
        public bool IsViewActive { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            if (startDisabled)
            {
                DisableView(true);
            }
            else
            {
                EnableView(true);
            }
        }

        public void SetCanvasActive(bool active)
        {
            canvasGroup.SetCanvasActive(active);
        }

        /// <summary>
        /// Guarded by IsViewActive, so a second call while the view is active does nothing.
        /// </summary>
        public virtual void EnableView(bool instant = false)
        {
            if (!IsViewActive)
            {
                IsViewActive = true;
                if (canvas != null)
                {
                    canvas.enabled = true;
                }
                if (subCanvases != null)
                {
                    for (int i = 0; i < subCanvases.Length; ++i)
                    {
                        subCanvases[i].enabled = true;
                    }
                }
                canvasGroup.SetCanvasActive(true);
                TransitionContent(true, instant);
            }
        }

        /// <summary>
        /// Not guarded, so every call restarts a slide-out from the current anchors and schedules
        /// OnDeactivated again.
        /// </summary>
        public virtual void DisableView(bool instant = false)
        {
            IsViewActive = false;
            // Input is blocked immediately so the view cannot be clicked while it slides away.
            canvasGroup.blocksRaycasts = false;
            TransitionContent(false, instant, OnDeactivated);
        }

        private void OnDeactivated()
        {
            // These Unity object checks treat destroyed components as absent, so this callback
            // tolerates a view torn down mid-transition.
            if (canvas)
            {
                canvas.enabled = false;
            }
            if (subCanvases != null)
            {
                for (int i = 0; i < subCanvases.Length; ++i)
                {
                    subCanvases[i].enabled = false;
                }
            }

            if (canvasGroup)
            {
                canvasGroup.SetCanvasActive(false); // hmm non-ideal but what can you do :,) PLEASE DON'T USE IN WORLD SPACE CANVAS GROUPS
            }
        }



        /// <summary>
        /// The opening anchors (0,0)-(1,1) fill the parent. The closing anchors (-1,0)-(0,1) sit
        /// one parent-width to the left, so closing slides the content off to the left.
        /// </summary>
        protected virtual Vector2 GetTransitionAnchorPoints(bool enabled, bool min)
        {
            // subclasses may wish to override this for better control over transition
            Vector2 anchorPoints;
            if (enabled)
            {
                // view is opening
                anchorPoints = min ? new Vector2(0f, 0f) : new Vector2(1f, 1f);
            }
            else
            {
                // view is closing
                anchorPoints = min ? new Vector2(-1f, 0f) : new Vector2(0f, 1f);
            }
            return anchorPoints;
        }





        private void TransitionContent(bool enable, bool instant = false, Action finishedCallback = null)
        {
            Vector2 desiredMinAnchor = GetTransitionAnchorPoints(enable, true);
            Vector2 desiredMaxAnchor = GetTransitionAnchorPoints(enable, false);
            // When instant, or when there is no transition target, the anchors snap to the target
            // and the callback runs synchronously before returning.
            if (instant || (transitionRectTransform == null))
            {
                // set new values instantly and do nothing else
                if (transitionRectTransform != null)
                {
                    transitionRectTransform.anchorMin = desiredMinAnchor;
                    transitionRectTransform.anchorMax = desiredMaxAnchor;
                }
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }
            // Starting from the current anchors lets a transition that was interrupted midway
            // continue from where it stopped.
            Vector2 startMinAnchor = transitionRectTransform.anchorMin;
            Vector2 startMaxAnchor = transitionRectTransform.anchorMax;
            // Animates over 0.25 with square-root easing, lerping both anchors from the captured
            // start to the target. finishedCallback is passed through to run when the transition
            // ends.
            TransitionManager.StartTransition(
            (lerp) => {
                transitionRectTransform.anchorMin = Vector2.Lerp(startMinAnchor, desiredMinAnchor, (float)lerp);
                transitionRectTransform.anchorMax = Vector2.Lerp(startMaxAnchor, desiredMaxAnchor, (float)lerp);
            },
            new object[] {0f,1f},
            0.25f,
            TransitionManager.TransitionSquareRoot,
            1,
            0f,
            finishedCallback);
        }
    }
}
