/*
 * Base for screens that sit behind a tab managed by ScreenSideTabs. Awake registers the screen
 * under the flag each subclass supplies, and OnDestroy deactivates and unregisters it. Enabling or
 * disabling the screen highlights or dims its tab icon. SetTabVisibility slides the tab by
 * animating the x of its anchorMin, and ButtonEvent_ToggleScreenVisibility opens or closes the
 * screen through ScreenSideTabs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public abstract class TormeTiaSideTabScreen : BritetoScreen
    {

#region SERIALIZE FIELDS
        [SerializeField]
        private CanvasGroup tabCanvasGroup;
        [SerializeField]
        private RectTransform tabRectTransform;
        [SerializeField]
        private Image tabIcon;
#endregion

        private bool tabActive;

        protected ScreenSideTabs SideTabScreen { get; private set; }

        /// <summary>
        /// Each subclass supplies the flag it is registered under in ScreenSideTabs.
        /// </summary>
        protected abstract GameConstants.SideTabFlag SideTabFlag { get; }

        protected override void Awake()
        {
            ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;
            if (screenManager != null)
            {
                SideTabScreen = screenManager.GetScreen<ScreenSideTabs>(GameConstants.ScreenSideTabsNameHash);
                SideTabScreen.AddTabScreen(SideTabFlag, this);
            }

            StartDisabled = true;

            base.Awake();
        }

        public override void Enable(bool instant = false)
        {
            // ScreenSideTabs is told first, then the base screen is enabled and the tab icon
            // highlighted.
            SideTabScreen.ActivateTabScreen(this);

            base.Enable(instant);
            SetTabSelected(true);
        }

        public override void Disable(bool instant = false)
        {
            base.Disable(instant);
            SetTabSelected(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // SideTabScreen stays null when Awake found no screen manager, and then there is
            // nothing to unregister.
            if (SideTabScreen != null)
            {
                SideTabScreen.DeactivateTabScreen(this);
                SideTabScreen.RemoveTabScreen(SideTabFlag, this);
            }
        }

        #region Color
        private static Color SelectedColor = Color.white;
        private static Color UnselectedColor = new Color(0.0f, 0.0f, 0.0f, 0.627451f);
        #endregion

        /// <summary>
        /// Does nothing if the state is unchanged. A selected tab becomes the last sibling, which
        /// in Unity UI draws it above its siblings.
        /// </summary>
        public void SetTabSelected(bool active)
        {
            if (tabActive != active)
            {
                tabActive = active;

                tabIcon.color = active ? SelectedColor : UnselectedColor;
                if (active)
                {
                    transform.SetAsLastSibling();
                }
            }
        }

        //Transition coroutine here since instant cannot stop it

        float anchorXpos = -1f;

        Coroutine resizeCoroutine = null;

        /// <summary>
        /// Stops any running anchor animation so a new one does not compete with it.
        /// </summary>
        private void StopResizeTransition()
        {
            if (resizeCoroutine != null)
                TransitionManager.StopTransition(resizeCoroutine);

            resizeCoroutine = null;
        }

        /// <summary>
        /// Shown tabs become active at once so the slide can be seen; hidden tabs first only stop
        /// taking raycasts and are fully deactivated when the slide ends. The target anchorMin x is
        /// 0.5 when visible equals sideTabScreenOpen, 0 when visible while the side tab screen is
        /// closed, and 1 when hidden while it is open.
        /// </summary>
        public void SetTabVisibility(bool visible, bool sideTabScreenOpen, bool instant = false)
        {
            if (visible)
            {
                tabCanvasGroup.SetCanvasActive(visible);
            }
            else
            {
                tabCanvasGroup.blocksRaycasts = false;
            }

            Vector2 desiredMinAnchor = visible == sideTabScreenOpen ? new Vector2(0.5f, 0.0f) : visible ? new Vector2(0.0f, 0f) : new Vector2(1.0f, 0f);

            // anchorXpos holds the last target x and starts at -1, which matches none of 0, 0.5 or
            // 1, so the first call always applies; later calls with the same target act only when
            // instant is set.
            if (anchorXpos != desiredMinAnchor.x || instant)
            {
                anchorXpos = desiredMinAnchor.x;
                StopResizeTransition();
                if (instant)
                {
                    ////set the anchor
                    tabRectTransform.anchorMin = desiredMinAnchor;
                    tabCanvasGroup.SetCanvasActive(visible);
                }
                else
                {

                    Vector2 currentAnchor = tabRectTransform.anchorMin;

                    // Lerps from the current anchor to the target over 0.25 with square-root
                    // easing; the completion callback deactivates the canvas of a hidden tab.
                    resizeCoroutine = TransitionManager.StartTransition((lerp) =>
                    {
                        //Lerp the anchors
                        tabRectTransform.anchorMin = Vector2.Lerp(currentAnchor, desiredMinAnchor, (float)lerp);
                    },
                            new object[] { 0f, 1f }, 0.25f, TransitionManager.TransitionSquareRoot, 1, 0f, () =>
                    {
                        if (!visible)
                        {
                            tabCanvasGroup.SetCanvasActive(visible);
                        }
                    });
                }
            }
            else if (!visible)
            {
                // The target is unchanged, so no transition runs and a hidden tab is deactivated
                // here instead.
                tabCanvasGroup.SetCanvasActive(visible);
            }
        }

        /// <summary>
        /// Empty hooks that subclasses may override to react to race changes.
        /// </summary>
        public virtual void ActivateRace(MeetingData meetingData, RaceData race)
        {

        }
        public virtual void DeactivateRace(RaceData race)
        {

        }

        /// <summary>
        /// Routes the change through ScreenSideTabs instead of enabling or disabling this screen
        /// directly.
        /// </summary>
        public void ButtonEvent_ToggleScreenVisibility()
        {
            if (Enabled)
            {
                SideTabScreen.DeactivateTabScreen(this);
            }
            else
            {
                SideTabScreen.ActivateTabScreen(this);
            }
        }
    }

}
