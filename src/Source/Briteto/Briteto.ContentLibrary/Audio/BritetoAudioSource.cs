using UnityEngine;

namespace Briteto.ContentLibrary.Audio
{
    /// <summary>
    /// Sits beside a pooled AudioSource and keeps it at the transform it is attached to.
    /// </summary>
    public class BritetoAudioSource : MonoBehaviour
    {
        private Transform attachedTransform;

        public void SetAttachedTransform(Transform newAttachedTransform)
        {
            attachedTransform = newAttachedTransform;
            UpdatePosition();
        }

        private void LateUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (attachedTransform != null)
            {
                transform.position = attachedTransform.position;
            }
        }
    }
}
