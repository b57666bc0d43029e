/*
 * A screen that can take part in the back-navigation stack. When stack navigation is switched on,
 * it registers with the screen manager on enable and unregisters on disable or destruction. A back
 * press is handled by StackNavigationPopped, which closes the screen unless it belongs to a
 * different navigation thread.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class ALVATIAScreen : BritetoScreen
    {
        //----------------------------------------------------------------
        // Screen Stack Navigation
        //----------------------------------------------------------------
        [Header("Screen Stack Navigation")]
        [SerializeField] private bool useStackNavigation = false;
        [SerializeField] private ScreenManagerTormeTia.NavigationStackOrder stackNavigationOrder;
        [SerializeField] private ScreenManagerTormeTia.NavigationStackThread stackThread = ScreenManagerTormeTia.NavigationStackThread.None;

        protected override void OnDestroy()
        {
            if (useStackNavigation)
            {
                var screenManager = ScreenManagerTormeTia.Instance;
                if (screenManager != null)
                {
                    screenManager.RemoveBackNavigationItem(this);
                }
            }

            base.OnDestroy();
        }

        public override void Enable(bool instant = false)
        {
            // Enabled is read before base.Enable runs, and only a disabled screen registers, so
            // enabling a screen that is already open doesn't add a second back entry.
            if (useStackNavigation && (Enabled == false))
            {
                var screenManager = ScreenManagerTormeTia.Instance;
                if (screenManager != null)
                {
                    screenManager.AddBackNavigationItem(stackNavigationOrder, StackNavigationPopped, item: this);
                }
            }

            base.Enable(instant);
        }

        public override void Disable(bool instant = false)
        {
            base.Disable(instant);

            if (useStackNavigation)
            {
                var screenManager = ScreenManagerTormeTia.Instance;
                if (screenManager != null)
                {
                    screenManager.RemoveBackNavigationItem(this);
                }
            }
        }

        /// <summary>
        /// A screen with no thread always closes and reports true. A threaded screen closes only
        /// when the manager's current thread matches its own; otherwise it returns false and stays
        /// open.
        /// </summary>
        protected virtual bool StackNavigationPopped(ScreenManagerTormeTia screenManager)
        {
            if (stackThread == ScreenManagerTormeTia.NavigationStackThread.None)
            {
                Disable();
                return true;
            }
            else
            {
                if (screenManager.CurrentStackThread == stackThread)
                {
                    Disable();
                    return true;
                }
            }

            return false;
        }
    }
}
