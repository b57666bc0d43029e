/*
 * Animates a panel between closed and open by moving its content's anchors, while a canvas group
 * controls whether it is shown and takes input. Open turns the canvas on and slides to 1. Close
 * stops raycasts at once, slides to 0, and hides the canvas only when that slide ends. Slide
 * cancels any running transition and starts again from the current amount, so reversing
 * mid-animation carries on from where it was instead of jumping. Subclasses read SlideAmount and
 * call Slide, StopSlide and SetSlide directly.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A panel whose content slides in when opened and out when closed (by anchors, as BritetoScreen's transition does).
    /// The older ScreenManager opens and closes the ones that are screens (IScreen) by type.
    /// </summary>
    public class UISlideBlock : BritetoBehaviour
    {
        [Header( "Slide Block" )]
        [SerializeField, Tooltip( "The type of Canvas this screen should be childed to on instantiation" )]
        protected ScreenManager.CanvasType canvasParent = ScreenManager.CanvasType.Body;

        [SerializeField]
        protected RectTransform content;

        [SerializeField]
        protected CanvasGroup canvasGroup;

        [SerializeField]
        protected Button closeButton;

        /// <summary>
        /// Anchors of the content when fully closed; with these defaults the content sits one full
        /// parent height below its parent.
        /// </summary>
        [SerializeField]
        private Vector2 closedMinAnchor = new Vector2( 0f, -1f );

        [SerializeField]
        private Vector2 closedMaxAnchor = new Vector2( 1f, 0f );

        [SerializeField]
        private float slideDuration = 0.25f;

        protected bool isOpen;
        private Coroutine slideCoroutine;

        public bool IsOpen => isOpen;
        public ScreenManager.CanvasType CanvasParent => canvasParent;
        public RectTransform Content => content;

        /// <summary>0 closed, 1 open.</summary>
        protected float SlideAmount { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            if ( closeButton != null )
            {
                closeButton.onClick.AddListener( OnCloseButtonClicked );
            }

            // Begins fully closed and hidden without animating, whatever anchors the content had
            // in the scene.
            SetSlide( 0f );
            canvasGroup.SetCanvasActive( false );
        }

        protected virtual void Start()
        {
        }

        public virtual void Open( object data = null )
        {
            if ( !isOpen )
            {
                isOpen = true;
                canvasGroup.SetCanvasActive( true );
                Slide( 1f );
            }
        }

        public virtual void Close()
        {
            if ( isOpen )
            {
                isOpen = false;
                // Input is cut at once so the panel can't be clicked while it closes; the canvas
                // is switched off only in the completion callback.
                canvasGroup.blocksRaycasts = false;
                Slide( 0f, () => canvasGroup.SetCanvasActive( false ) );
            }
        }

        public virtual void OnCloseButtonClicked()
        {
            Close();
        }

        protected void Slide( float toAmount, Action onComplete = null )
        {
            StopSlide();

            float fromAmount = SlideAmount;
            // A coroutine can't run on an inactive object, so the amount is applied at once and
            // the callback still runs, which keeps Close's hide step from being lost.
            if ( slideDuration <= 0f || !gameObject.activeInHierarchy )
            {
                SetSlide( toAmount );
                onComplete?.Invoke();
                return;
            }

            // The transition drives a value from 0 to 1 over slideDuration. Each step maps it from
            // the captured start to the target, e.g. closing after stopping at 0.6 lerps 0.6 down
            // to 0.
            slideCoroutine = TransitionManager.StartTransition( this, lerp => SetSlide( Mathf.Lerp( fromAmount, toAmount, (float)lerp ) ),
                new object[] { 0f, 1f }, slideDuration, TransitionManager.TransitionSquareRoot, 1, 0f, () =>
                {
                    slideCoroutine = null;
                    onComplete?.Invoke();
                } );
        }

        protected void StopSlide()
        {
            if ( slideCoroutine != null )
            {
                TransitionManager.StopTransition( slideCoroutine );
                slideCoroutine = null;
            }
        }

        protected void SetSlide( float amount )
        {
            SlideAmount = amount;
            // At 0 the anchors are the closed ones and at 1 they span the whole parent; with the
            // defaults, 0.5 gives min (0, -0.5) and max (1, 0.5).
            content.anchorMin = Vector2.Lerp( closedMinAnchor, Vector2.zero, amount );
            content.anchorMax = Vector2.Lerp( closedMaxAnchor, Vector2.one, amount );
        }
    }
}
