/*
 * Converts a screen position, or the mouse position when none is given, into a world point at
 * world depth zDepth. A null camera falls back to Camera.main. An orthographic camera takes x and
 * y from the ray origin; a perspective camera unprojects at a matching distance. The two
 * specialised methods each run one branch without checking the projection.
 */
using Briteto.ContentLibrary;
using UnityEngine;


namespace Briteto.ContentLibrary
{
    public static class UtilityInput
    {
        public static Vector3 GetInputToWorldPosition(Vector3? inputPosition = null, float zDepth = 0, Camera camera = null)
        {
            if (null == camera)
            {
                camera = Camera.main;
            }

            if (camera.orthographic)
            {
                // The ray origin lies on the near plane under the screen point; its x and y are
                // kept and z is replaced with zDepth.
                Ray ray = camera.ScreenPointToRay(inputPosition ?? Input.mousePosition);
                return new Vector3(ray.origin.x, ray.origin.y, zDepth);
            }
            else
            {
                Vector3 worldSpace = inputPosition ?? Input.mousePosition;
                // ScreenToWorldPoint reads z as a distance in front of the camera. Example: a
                // camera at z=-10 with zDepth 0 gives 10. This equals the gap to the plane only
                // when the camera looks straight down the z axis.
                worldSpace.z = zDepth - camera.transform.position.z;
                return camera.ScreenToWorldPoint(worldSpace);
            }
        }

        public static Vector3 GetPerspectiveInputToWorldPosition(Vector3? inputPosition = null, float zDepth = 0, Camera camera = null)
        {
            if (null == camera)
            {
                camera = Camera.main;
            }

            Vector3 worldSpace = inputPosition ?? Input.mousePosition;
            worldSpace.z = zDepth - camera.transform.position.z;
            return camera.ScreenToWorldPoint(worldSpace);
        }

        public static Vector3 GetOrthographicInputToWorldPosition(Vector3? inputPosition = null, float zDepth = 0, Camera camera = null)
        {
            Ray ray = (camera ?? Camera.main).ScreenPointToRay(inputPosition ?? Input.mousePosition);
            return new Vector3(ray.origin.x, ray.origin.y, zDepth);
        }
    }

}
