/*
 * Keeps the object facing the same way as the camera on every post-update. The camera transform
 * and the forward and up vectors derived from it are static, so all instances share them. The
 * first instance to update in a frame recomputes them, and each instance then calls LookAt along
 * that forward with that up.
 */
using UnityEngine;

namespace Briteto
{
    public class AlwaysFaceCamera : BritetoBehaviour
    {
        public Camera Camera;

        /// <summary>
        /// Static, so the last Start to run decides which camera every instance follows, whatever
        /// each instance's own Camera field holds.
        /// </summary>
        private static Transform cameraTransform;

        private static Quaternion cameraRotation;
        private static Vector3 cachedUp;
        private static Vector3 cachedForward;
        private static Vector3 rotationMulForward;
        private static Vector3 rotationMulUp;

        private static int lastFrame;

        protected override void Awake()
        {
            base.Awake();

            BritetoBehaviourManager.AddUpdate(this, BritetoBehaviourUpdateTypes.PostUpdate);

            cachedUp = Vector3.up;
            cachedForward = Vector3.forward;

            // Each new instance resets the shared frame marker, so the next update recomputes the
            // shared vectors.
            lastFrame = -1;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            BritetoBehaviourManager.AddUpdate(this, BritetoBehaviourUpdateTypes.PostUpdate);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            BritetoBehaviourManager.RemoveUpdate(this);
        }

        // Use this for initialization
        void Start()
        {
            if(Camera == null)
            {
                Camera = Camera.main;
            }
            cameraTransform = Camera.transform;
        }

        public override void UpdateScript()
        {
            // Only the first instance updating in a frame refreshes the shared rotation. The
            // others reuse it, provided their own Camera field is set.
            if (lastFrame != Time.frameCount && Camera != null)
            {
                cameraRotation = cameraTransform.rotation;
                lastFrame = Time.frameCount;

                rotationMulForward = cameraRotation * cachedForward;
                rotationMulUp = cameraRotation * cachedUp;
            }

            // The target is this object's position plus the camera's forward, so the object ends
            // up parallel to the camera's view direction rather than pointing at the camera.
            myTransform.LookAt(myTransform.position + rotationMulForward, rotationMulUp);
        }
    }
}
