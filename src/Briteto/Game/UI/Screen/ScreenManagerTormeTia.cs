using System;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// The app's screen manager: BritetoScreenManager's screens, fades and loading screen, plus the back-navigation stack
    /// that the back key (Escape, Android's back button) pops.
    /// </summary>
    public class ScreenManagerTormeTia : BritetoScreenManager
    {
        /// <summary>Where an item sits in the back-navigation stack: a higher order is popped first.</summary>
        public enum NavigationStackOrder
        {
            BelowSideTabs,
            SideTabs,
            AboveSideTabs
        }

        /// <summary>The main view an item belongs to: an item of another thread than the current one lets the back key pass.</summary>
        public enum NavigationStackThread
        {
            None,
            HorseRacing,
            BetHistory
        }

        private class BackNavigationItem
        {
            public NavigationStackOrder Order;
            public Func<ScreenManagerTormeTia, bool> Popped;
            public BritetoScreen Item;
        }

        /// <summary>Bottom first: the last item is the top of the stack.</summary>
        private readonly List<BackNavigationItem> backNavigationStack = new List<BackNavigationItem>();

        public static new ScreenManagerTormeTia Instance => GetInstance<ScreenManagerTormeTia>();

        public NavigationStackThread CurrentStackThread { get; set; }

        public override void Update()
        {
            base.Update();

            if (!IsFading() && (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(3)))
            {
                NavigateBack();
            }
        }

        /// <summary>
        /// Runs the function on the screen of that name hash, if the manager holds one.
        /// </summary>
        public static void ExecuteScreenFunction<T>(int screenNameHash, Action<T> screenFunction) where T : BritetoScreen
        {
            ScreenManagerTormeTia screenManager = Instance;
            if (screenManager != null)
            {
                T screen = screenManager.GetScreen<T>(screenNameHash);
                if (screen != null)
                {
                    screenFunction(screen);
                }
            }
        }

        public bool IsScreenLandscape()
        {
            return Screen.width > Screen.height;
        }

        public Coroutine ShowLoadScreen()
        {
            return ShowLoadScreen(BritetoLoadingScreen.Type.Normal);
        }

        /// <summary>
        /// Puts the item on the stack above every item of a lower or equal order (an item already there is moved).
        /// When popped, the callback says whether it took the back press.
        /// </summary>
        public void AddBackNavigationItem(NavigationStackOrder order, Func<ScreenManagerTormeTia, bool> popped, BritetoScreen item)
        {
            RemoveBackNavigationItem(item);

            int index = backNavigationStack.FindLastIndex(x => x.Order <= order) + 1;
            backNavigationStack.Insert(index, new BackNavigationItem { Order = order, Popped = popped, Item = item });
        }

        public void RemoveBackNavigationItem(BritetoScreen item)
        {
            backNavigationStack.RemoveAll(x => ReferenceEquals(x.Item, item));
        }

        /// <summary>
        /// Offers the back press to the items from the top of the stack down; the first that takes it leaves the stack.
        /// </summary>
        public bool NavigateBack()
        {
            BackNavigationItem[] items = backNavigationStack.ToArray();
            for (int i = items.Length - 1; i >= 0; i--)
            {
                if (items[i].Popped(this))
                {
                    backNavigationStack.Remove(items[i]);
                    return true;
                }
            }

            return false;
        }
    }
}
