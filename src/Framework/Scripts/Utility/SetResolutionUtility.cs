/*
 * Passes width, height and the full-screen flag straight to Screen.SetResolution, alongside a
 * public static flag that other code can set.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class SetResolutionUtility
    {
        public static bool hasEditorResolutions = false;

        public static void SetResolution(int width, int height, bool isFullScreen)
        {
            Screen.SetResolution(width, height, isFullScreen);
        }
    }
}
