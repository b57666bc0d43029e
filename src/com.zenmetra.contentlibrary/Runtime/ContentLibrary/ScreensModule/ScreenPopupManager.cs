using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.ContentLibrary.ScreensModule
{
    /// <summary>
    ///  Brief: Static class that handels the selectable bouble up method and deactivation of control from screen popups.
    /// </summary>
    public static class ScreenPopupManager
    {
        /// <summary>
        /// These are static, so entries persist across scene loads and are shared by every caller.
        /// </summary>
        public static List<Selectable> previouslySelectedSelectables = new List<Selectable>();
        public static List<BritetoScreen> previouslySelectedSelectablesScreens = new List<BritetoScreen>();
    }
}
