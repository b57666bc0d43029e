/*
 * Runs one screen in a ScreenGroup, using four flags so that Enable and Disable each take effect
 * once per cycle. Enable sets isEnabling, and OnEnableComplete clears it and sets hasEnabled.
 * Disable sets isDisabling, and OnDisableComplete clears it and sets hasDisabled. When enabling
 * finishes, it stores the object the EventSystem had selected, then highlights the default button
 * at once and again after 0.2 seconds. When disabling finishes, it can give focus back to that
 * stored selectable. SetScreenIndex must be called before ProgressScreen so the group and index
 * are set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Briteto.ContentLibrary.ScreensModule
{
    /// <summary>
    /// Brief: The main screens that handle all the subscreens.
    /// </summary>
    public class ScreenProgressor : BritetoScreen
    {
        [Header("Progressor")]
        [SerializeField]
        protected Selectable defaultButton;

        /// <summary>
        /// This serialized value is replaced in OnEnableComplete whenever defaultButton is set.
        /// </summary>
        [SerializeField]
        protected Selectable preDefaultButton;

        [SerializeField]
        protected bool canSkip;

        [Tooltip("If true: Highlights and makes interactive of previous selectable")]
        [SerializeField]
        private bool isSelectPreviousSelectable;

        protected bool isEnding;

        private int screenIndex;
        private ScreenGroup myScreenGroup;

        [Header("Screen Events")]
        public UnityEvent OnDisableCompleteEvent;

        public UnityEvent OnEnableCompleteEvent;

        public UnityEvent OnEnableBeginEvent;
        public UnityEvent OnDisableBeginEvent;

        protected bool isEnabling;
        protected bool isDisabling;
        protected bool hasEnabled;
        /// <summary>
        /// Starts true, so the first Enable passes CanEnable.
        /// </summary>
        protected bool hasDisabled = true;

        private Coroutine disableRoutine;

        public void SetScreenIndex(ScreenGroup newGroup, int newIndex)
        {
            screenIndex = newIndex;
            myScreenGroup = newGroup;
        }

        public void ProgressScreen()
        {
            myScreenGroup.ProgressScreens(screenIndex);
        }

        /// <summary>
        /// Returns null when defaultButton is unset or is a Selectable that is not a Button.
        /// </summary>
        public Button GetDefaultButton()
        {
            if (defaultButton)
            {
                return defaultButton as Button;
            }

            return null;
        }

        public Selectable GetPreDefaultSelectedSelectable()
        {
            return preDefaultButton;
        }

        public bool CanEnable()
        {
            return isEnabling == false && hasDisabled == true;
        }

        public bool CanDisable()
        {
            return hasEnabled == true && isDisabling == false;
        }

        public override void ScreenAwake()
        {
            // StartDisabled is set before the base call, so the base runs with it already false.
            StartDisabled = false;

            base.ScreenAwake();
        }

        public override void Enable(bool instant = false)
        {
            if (CanEnable())
            {
                // Flags are changed before the begin event and base call, so a repeat Enable
                // during the transition fails CanEnable.
                hasDisabled = false;
                isEnabling = true;
                OnEnableBeginEvent.Invoke();

                base.Enable(instant);
            }
        }

        public override void OnEnableComplete()
        {
            if (isEnabling == true)
            {
                base.OnEnableComplete();
                isEnabling = false;
                hasEnabled = true;

                // The previous selection is stored here, before defaultButton is highlighted, so
                // it records what was selected outside this screen.
                if (defaultButton != null)
                {
                    //Get Selectable not throu External Screen
                    if (EventSystem.current.currentSelectedGameObject)
                    {
                        preDefaultButton = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
                    }
                    else
                    {
                        preDefaultButton = null;
                    }

                    defaultButton.Highlight();
                }

                OnEnableCompleteEvent.Invoke();

                // The second highlight 0.2 seconds later covers a selection that changed right
                // after enabling.
                StartCoroutine(HighlightInTime());
            }
        }

        private IEnumerator HighlightInTime()
        {
            yield return new WaitForSeconds(.2f);

            if (defaultButton != null)
            {
                defaultButton.Highlight();
            }
        }

        public override void Disable(bool instant = false)
        {
            if (CanDisable())
            {
                isDisabling = true;
                hasEnabled = false;

                // Unlike Enable, the base transition starts before OnDisableBeginEvent fires.
                base.Disable(instant);
                OnDisableBeginEvent.Invoke();
            }
        }

        public override void OnDisableComplete()
        {
            if (isDisabling == true)
            {
                isDisabling = false;

                base.OnDisableComplete();

                OnDisableCompleteEvent.Invoke();
                hasDisabled = true;

                // The selectable is made interactable before Select, so Select works even on a
                // control that was turned off.
                if (isSelectPreviousSelectable == true && GetPreDefaultSelectedSelectable())
                {
                    GetPreDefaultSelectedSelectable().interactable = true;
                    GetPreDefaultSelectedSelectable().Select();
                }
            }
        }

        /// <summary>
        /// Any pending delayed disable is stopped first, so only the latest delay counts. The
        /// disable it starts is still checked by CanDisable.
        /// </summary>
        public void DisableDelayed(float delayTime)
        {
            if (disableRoutine != null)
            {
                StopCoroutine(disableRoutine);
            }

            disableRoutine = StartCoroutine(DisableDelayedRoutine(delayTime));
        }

        private IEnumerator DisableDelayedRoutine(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            Disable();
        }

        protected override bool IsAnimatorTransitioning
        {
            get
            {
                return false;
            }
        }
    }
}
