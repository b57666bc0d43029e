using UnityEngine;

namespace Briteto.ContentLibrary
{
    /// <summary>
    /// Windows desktop helpers.
    /// </summary>
    public static class UtilityWindowsPlatform
    {
        /// <summary>
        /// Asks for the user's attention by flashing the app's task bar icon. The player stand-in has no window,
        /// so the request is only logged.
        /// </summary>
        public static void FlashTaskBarIcon()
        {
            Debug.Log("Flashing task bar icon");
        }
    }
}
