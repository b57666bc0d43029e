using System.Collections.Generic;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// The side panel that holds the side-tab screens (meeting information, bet calculator, form filter...), one active at a time.
    /// Closed, it shows the tabs of the sub tab flags at its edge; opened by a tab, it shows the tabs of the main flags.
    /// </summary>
    public class ScreenSideTabs : ALVATIAScreen
    {
        public static ScreenSideTabs Instance { get; private set; }

        private readonly List<KeyValuePair<GameConstants.SideTabFlag, TormeTiaSideTabScreen>> tabScreens = new List<KeyValuePair<GameConstants.SideTabFlag, TormeTiaSideTabScreen>>();
        private TormeTiaSideTabScreen activeTabScreen;
        private TormeTiaSideTabScreen enablingTabScreen;
        private GameConstants.SideTabFlag mainTabFlags;
        private GameConstants.SideTabFlag subTabFlags;

        protected override void Awake()
        {
            Instance = this;

            base.Awake();
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            base.OnDestroy();
        }

        public void AddTabScreen(GameConstants.SideTabFlag flag, TormeTiaSideTabScreen tabScreen)
        {
            RemoveTabScreen(flag, tabScreen);
            tabScreens.Add(new KeyValuePair<GameConstants.SideTabFlag, TormeTiaSideTabScreen>(flag, tabScreen));
            tabScreen.SetTabVisibility((GetVisibleFlags() & flag) != 0, Enabled, true);
        }

        public void RemoveTabScreen(GameConstants.SideTabFlag flag, TormeTiaSideTabScreen tabScreen)
        {
            tabScreens.RemoveAll(x => x.Key == flag && ReferenceEquals(x.Value, tabScreen));
        }

        /// <summary>
        /// Opens the panel on this tab screen, closing the one active before.
        /// </summary>
        public void ActivateTabScreen(TormeTiaSideTabScreen tabScreen)
        {
            if (activeTabScreen != tabScreen)
            {
                TormeTiaSideTabScreen previousTabScreen = activeTabScreen;
                activeTabScreen = tabScreen;

                if (previousTabScreen != null && previousTabScreen.Enabled)
                {
                    previousTabScreen.Disable();
                }
            }

            if (Enabled)
            {
                RefreshTabVisibility(false);
            }
            else
            {
                Enable();
            }

            // The tab screen's Enable calls back here: enable it only once.
            if (!tabScreen.Enabled && enablingTabScreen != tabScreen)
            {
                enablingTabScreen = tabScreen;
                tabScreen.Enable();
                enablingTabScreen = null;
            }
        }

        public void DeactivateTabScreen(TormeTiaSideTabScreen tabScreen)
        {
            if (this != null && tabScreen != null && activeTabScreen == tabScreen)
            {
                DeactivateActiveTabScreen();
            }
        }

        /// <summary>
        /// Closes the active tab screen, and with it the panel.
        /// </summary>
        public void DeactivateActiveTabScreen()
        {
            if (Enabled)
            {
                Disable();
            }
            else
            {
                CloseActiveTabScreen();
                RefreshTabVisibility(false);
            }
        }

        /// <summary>
        /// Sets which tabs show: the main flags while the panel is open, the sub flags while it is closed.
        /// An active tab screen whose tab leaves the main flags closes.
        /// </summary>
        public void SetSideTabFlags(GameConstants.SideTabFlag mainFlags = GameConstants.SideTabFlag.None, GameConstants.SideTabFlag subFlags = GameConstants.SideTabFlag.None)
        {
            mainTabFlags = mainFlags;
            subTabFlags = subFlags;

            int activeIndex = tabScreens.FindIndex(x => ReferenceEquals(x.Value, activeTabScreen));
            if (activeIndex >= 0 && (tabScreens[activeIndex].Key & mainTabFlags) == 0)
            {
                DeactivateActiveTabScreen();
            }
            else
            {
                RefreshTabVisibility(false);
            }
        }

        public void ActivateRace(MeetingData meetingData, RaceData race)
        {
            for (int i = 0; i < tabScreens.Count; i++)
            {
                if (tabScreens[i].Value != null)
                {
                    tabScreens[i].Value.ActivateRace(meetingData, race);
                }
            }
        }

        public void DeactivateRace(RaceData race)
        {
            for (int i = 0; i < tabScreens.Count; i++)
            {
                if (tabScreens[i].Value != null)
                {
                    tabScreens[i].Value.DeactivateRace(race);
                }
            }
        }

        public override void Enable(bool instant = false)
        {
            base.Enable(instant);
            RefreshTabVisibility(instant);
        }

        public override void Disable(bool instant = false)
        {
            CloseActiveTabScreen();

            base.Disable(instant);
            RefreshTabVisibility(instant);
        }

        private void CloseActiveTabScreen()
        {
            TormeTiaSideTabScreen tabScreen = activeTabScreen;
            activeTabScreen = null;

            if (tabScreen != null && tabScreen.Enabled)
            {
                tabScreen.Disable();
            }
        }

        private GameConstants.SideTabFlag GetVisibleFlags()
        {
            return Enabled ? mainTabFlags : subTabFlags;
        }

        private void RefreshTabVisibility(bool instant)
        {
            GameConstants.SideTabFlag visibleFlags = GetVisibleFlags();
            for (int i = 0; i < tabScreens.Count; i++)
            {
                if (tabScreens[i].Value != null)
                {
                    tabScreens[i].Value.SetTabVisibility((visibleFlags & tabScreens[i].Key) != 0, Enabled, instant);
                }
            }
        }
    }
}
