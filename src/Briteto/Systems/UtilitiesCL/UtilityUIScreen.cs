/*
 * Converts positions between UI canvas space and world space. Cameras that are not passed in
 * default to Camera.main. When the UI camera and the main camera are the same, the overlay methods
 * skip the viewport step and pass the position through or use a single screen conversion.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class UtilityUIScreen
    {
        public static Vector3 GetCameraSpaceUIToWorldPosition ( RectTransform rectTransfrom, float scaleFactor = 1, Camera camera = null )
        {
            // Anchored position is treated as a fraction of the screen plus the scaled position;
            // e.g. width 1920, anchored x 0.5, position x 10, scale 2 gives 960 + 20 = 980.
            Vector2 screenPosition = new Vector2 (
                                    Screen.width * rectTransfrom.anchoredPosition.x + rectTransfrom.position.x * scaleFactor,
                                    Screen.height * rectTransfrom.anchoredPosition.y + rectTransfrom.position.y * scaleFactor
                                );
            // The Vector2 widens with z 0, so the world point is taken at zero distance from the
            // camera.
            Vector3 worldPosition = ( camera ?? Camera.main ).ScreenToWorldPoint ( screenPosition );
            return worldPosition;
        }

        public static Vector3 GetOverlaySpaceUIToWorldPosition ( Vector3 position, float zDepth = 0, Camera uiCamera = null, Camera mainCamera = null )
        {
            if ( null == uiCamera ) { uiCamera = Camera.main; }
            if ( null == mainCamera ) { mainCamera = Camera.main; }

            // With one camera the input comes back unchanged and zDepth is ignored.
            if ( uiCamera == mainCamera ) { return position; }

            Vector3 viewportPosition = uiCamera.WorldToViewportPoint ( position );
            // Viewport z is a distance from the camera; e.g. main camera at z -10 and zDepth 0
            // gives 10.
            viewportPosition.z = zDepth - mainCamera.transform.position.z;

            Vector3 newWorldPosition = mainCamera.ViewportToWorldPoint ( viewportPosition );

            return newWorldPosition;
        }

        /// <summary>
        /// Treats the object's world position as screen coordinates and never reads uiCamera.
        /// </summary>
        public static Vector3 GetOverlaySpaceUIToWorldPosition ( GameObject gameObject, float zDepth = 0, Camera uiCamera = null, Camera mainCamera = null )
        {
            var newPosition = gameObject.transform.position;
            newPosition.z = zDepth - ( mainCamera ?? Camera.main ).transform.position.z;
            return ( mainCamera ?? Camera.main ).ScreenToWorldPoint ( newPosition );
        }

        public static Vector2 GetWorldToOverlaySpaceUIPosition ( Vector3 worldPosition, Camera uiCamera = null, Camera mainCamera = null )
        {
            if ( null == uiCamera ) { uiCamera = Camera.main; }
            if ( null == mainCamera ) { mainCamera = Camera.main; }

            if ( uiCamera == mainCamera )
            {
                // One camera case: the Vector3 screen point is narrowed to x and y.
                return mainCamera.WorldToScreenPoint ( worldPosition );
            }

            // Maps through the viewport so the result lands on the same relative spot of the UI
            // camera's screen.
            Vector3 viewportPosition = mainCamera.WorldToViewportPoint ( worldPosition );
            return (Vector2)uiCamera.ViewportToScreenPoint ( viewportPosition );
        }
    }
}
