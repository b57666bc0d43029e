/*
 * Orbits the camera around the target actor's body using player input. Horizontal and vertical
 * axes turn yaw and pitch, a dolly axis changes distance, and a focus axis lifts the camera. Each
 * value is accumulated per frame, scaled by its speed and Time.deltaTime, then clamped before the
 * rotation and position are written.
 */
using Briteto.ContentLibrary.CameraModule;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary.ModelViewerModule
{
    public class CameraControllerModelViewer : BritetoCameraController
    {
        public const string CameraControllerName = "CameraControllerModelViewer";
        
        [SerializeField]
        private float distance = 5.0f;

        [SerializeField]
        private float xSpeed = 120.0f;

        [SerializeField]
        private float ySpeed = 120.0f;

        [SerializeField]
        private float yMinLimit = -20f;

        [SerializeField]
        private float yMaxLimit = 80f;

        [SerializeField]
        private float distanceMin = .5f;

        [SerializeField]
        private float distanceMax = 15f;

        [SerializeField]
        private float cameraOffsetYMin;

        [SerializeField]
        private float cameraOffsetYMax = 2;

        [SerializeField]
        private float cameraOffsetYSpeed = 0.5f;

        [SerializeField]
        private float cameraDollySpeed = 0.25f;

        [SerializeField]
        private int playerControllerIndex;

        /// <summary>
        /// x holds yaw and y holds pitch, in degrees. Start copies them crosswise from this
        /// object's transform Euler angles.
        /// </summary>
        private float x;
        private float y;
        /// <summary>
        /// Vertical lift added to the camera position. It starts at 0 and stays between
        /// cameraOffsetYMin and cameraOffsetYMax.
        /// </summary>
        private float cameraOffsetY;

        private void Start()
        {
            var angles = transform.eulerAngles;
            x = angles.y;
            y = angles.x;
        }

        public override void UpdateController()
        {
            // Without a target, the camera is left where it is.
            if (targetActor != null)
            {
                var targetTransform = targetActor.GetActorBody<BritetoActorBody>().transform;

                var im = Singleton<BritetoInputManager>.Instance;

                x += im.GetAxis(playerControllerIndex, ModelViewerInputActions.OrbitCameraHorizontal) * xSpeed * Time.deltaTime;
                // The axis is negated before it is added to pitch. Only pitch is clamped; yaw
                // accumulates freely.
                y += -im.GetAxis(playerControllerIndex, ModelViewerInputActions.OrbitCameraVertical) * ySpeed * Time.deltaTime;
                y = MathCL.ClampAngle(y, yMinLimit, yMaxLimit);

                var rotation = Quaternion.Euler(y, x, 0);

                distance += -im.GetAxis(playerControllerIndex, ModelViewerInputActions.DollyCameraZ) * cameraDollySpeed * Time.deltaTime;
                distance = Mathf.Clamp(distance, distanceMin, distanceMax);

                // The camera sits distance units behind the target along the rotated forward axis.
                // For example, with zero rotation and distance 5, it ends up at the target
                // position minus 5 on Z.
                var negDistance = new Vector3(0.0f, 0.0f, -distance);
                var position = rotation * negDistance + targetTransform.position;

                cameraOffsetY += im.GetAxis(playerControllerIndex, ModelViewerInputActions.MoveFocusOffset) * cameraOffsetYSpeed * Time.deltaTime;
                cameraOffsetY = Mathf.Clamp(cameraOffsetY, cameraOffsetYMin, cameraOffsetYMax);
                // Only the position is lifted and the rotation is unchanged, so the view shifts
                // upward instead of tilting toward the target.
                position += Vector3.up * cameraOffsetY;
                
                cameraTransform.rotation = rotation;
                cameraTransform.position = position;
            }
        }
    }
}
