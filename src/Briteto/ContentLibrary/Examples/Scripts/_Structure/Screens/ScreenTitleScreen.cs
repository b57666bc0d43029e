/*
 * Drives the title screen menu. On Awake it attaches StartButtonClicked to the default
 * selectable's click. When the screen is enabled it turns on UI input for all players. If the
 * button is already highlighted once enabling completes, it is deselected and highlighted again
 * 0.4 seconds later. On click, the player holding Submit (or Start, as a fallback) becomes the
 * primary player, that player's controller maps are disabled, and OnStartButtonClicked is raised.
 */
using Briteto.ContentLibrary.InputModule;
using System.Collections;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    /// <summary>
    /// Override this for your project.
    /// </summary>
    public class ScreenTitleBase : BritetoScreenMenu
    {
        public UnityEngine.Events.UnityEvent OnStartButtonClicked;

        protected int playerPressedButtonIndex;
        protected bool wasActionPressed = false;
        protected bool hasBusyRef = false;

        protected override void Awake()
        {
            // This is set before base.Awake runs. defaultSelectable is cast to Button on the next
            // line, so the default selectable must be a Button or the cast throws.
            this.isPushPopUI = false;//don't push pop this window
            //re-add event to specific standard control
            ((UnityEngine.UI.Button)this.defaultSelectable).onClick.RemoveAddEvent(StartButtonClicked);
            base.Awake();
        }

        public override void ScreenAwake()
        {
            base.ScreenAwake();
        }

        public override void Enable(bool instant = false)
        {            
            //Enable
            base.Enable(instant);

            if(this.defaultSelectable)
            {
                BritetoInputManager.EnableAllPlayersUI();
            }
        }

        public override void OnEnableComplete()
        {
            base.OnEnableComplete();
            if (this.defaultSelectable.IsHighlighted())
            {
                // The coroutine only starts when the button is already highlighted at the moment
                // enabling completes.
                StartCoroutine(this.WaitForInput());
            }
        }

        /// <summary>
        /// Clears the selection, waits 0.4 seconds of scaled game time, then highlights the default
        /// selectable again.
        /// </summary>
        private IEnumerator WaitForInput()
        {
            Debug.Log("Disabling TitleScreen button for 0.4f seconds.");
            SelectableUtility.Deselect();
            yield return new WaitForSeconds(0.4f);
            this.defaultSelectable.Highlight();
        }

        public override void ScreenUpdate()
        {
            //update base
            base.ScreenUpdate();

            if(this.defaultSelectable)
            {
                // This is only reassigned while the button is highlighted and interactable, so
                // otherwise wasActionPressed keeps its last value.
                if(this.defaultSelectable.IsHighlighted() && defaultSelectable.interactable) {
                    wasActionPressed = BritetoInputManager.Instance.ActionPressed(CLInputActions.UISubmit, out playerPressedButtonIndex, false);
                }
            }            
        }

        public void StartButtonClicked()
        {
            ButtonStartPressed_OnClick();
        }

        public virtual void ButtonStartPressed_OnClick()
        {
            int playerHeldButtonIndex = -1;
            BritetoInputManager.Instance.ActionHeld(CLInputActions.UISubmit, out playerHeldButtonIndex);
            // Start is only checked if no Submit holder set the index away from its -1 start
            // value.
            if(playerHeldButtonIndex == -1) {
                BritetoInputManager.Instance.ActionHeld(CLInputActions.UIStart, out playerHeldButtonIndex);
            }
            // The index passed here can still be -1 if neither action was held.
            BritetoInputManager.Instance.SetPrimaryPlayerIndex(playerHeldButtonIndex, true, true, false);
            BritetoInputManager.Instance.DisableAllControllerMapsForPlayers(playerHeldButtonIndex);

            OnStartButtonClicked.Invoke();            
        }
    }
}
