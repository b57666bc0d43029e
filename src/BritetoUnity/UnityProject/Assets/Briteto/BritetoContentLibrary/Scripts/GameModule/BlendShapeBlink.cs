/*
 * Drives a repeating eye blink by setting blend-shape weights on this object's SkinnedMeshRenderer
 * and on any linked renderers. Start registers for the manager's post-update only if the renderer
 * is found. Each UpdateScript counts blinkTimer down by frame time and holds the weights at 0
 * while the timer is non-negative. Once the timer goes negative, the weights run from 100 down to
 * 0 over blinkLength seconds, and then a new random delay is drawn.
 */
using UnityEngine;

namespace Briteto
{
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class BlendShapeBlink : BritetoBehaviour
    {
        [SerializeField]
        private float minBlinkDelay = 3.5f;
        [SerializeField]
        private float maxBlinkDelay = 4.5f;
        [SerializeField]
        private int[] eyeBlendShapeIDs = { 0, 1 };
        [SerializeField]
        private LinkedRendererData[] linkedRenderers;

        /// <summary>
        /// Length of one blink in seconds. It sets how far below zero blinkTimer runs before a new
        /// delay is drawn.
        /// </summary>
        private float blinkLength = 0.1f;

        private int connectedMeshCount;
        private SkinnedMeshRenderer skinnedMeshRenderer;
        /// <summary>
        /// A positive value is the seconds left until the next blink; a value between -blinkLength
        /// and 0 is progress through a blink. It starts at 0, so the first update takes the idle
        /// branch and the first blink begins on the second update.
        /// </summary>
        private float blinkTimer;

        [System.Serializable]
        private struct LinkedRendererData
        {
            public SkinnedMeshRenderer renderer;
            public int[] eyeBlendShapeIDs;

            public LinkedRendererData(SkinnedMeshRenderer renderer, int[] eyeBlendShapeIDs)
            {
                this.renderer = renderer;
                this.eyeBlendShapeIDs = eyeBlendShapeIDs;
            }
        }

        void Start()
        {
            skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            // A null linkedRenderers array is treated as empty, so the loops below skip it.
            connectedMeshCount = (linkedRenderers != null) ? linkedRenderers.Length : 0;

            if (skinnedMeshRenderer != null)
            {
                BritetoBehaviourManager.AddUpdate(this, BritetoBehaviourUpdateTypes.PostUpdate);
            }
        }

        public override void UpdateScript()
        {
            base.UpdateScript();

            if (blinkTimer < 0.0f)
            {
                // Example: blinkTimer -0.05 with blinkLength 0.1 gives t = 0.5 and weight 50. The
                // weight jumps to near 100 when the blink starts and falls to 0 as the timer
                // drops.
                float animationPlaybackStep = Mathf.Lerp(100f, 0f, (blinkTimer / -blinkLength));

                UpdateBlendShapeWeight(skinnedMeshRenderer, eyeBlendShapeIDs, animationPlaybackStep);

                for (int i = 0; i < connectedMeshCount; ++i)
                {
                    UpdateBlendShapeWeight(linkedRenderers[i].renderer, linkedRenderers[i].eyeBlendShapeIDs, animationPlaybackStep);
                }

                blinkTimer -= Time.deltaTime;

                if (blinkTimer < -blinkLength)
                {
                    // The delay is redrawn only after the timer passes -blinkLength. With the
                    // defaults, blinks start every 3.5 to 4.5 seconds plus the blink itself.
                    blinkTimer = Random.Range(minBlinkDelay, maxBlinkDelay);
                }
            }
            else
            {
                float animationPlaybackStep = 0.0f;

                UpdateBlendShapeWeight(skinnedMeshRenderer, eyeBlendShapeIDs, animationPlaybackStep);

                for (int i = 0; i < connectedMeshCount; ++i)
                {
                    UpdateBlendShapeWeight(linkedRenderers[i].renderer, linkedRenderers[i].eyeBlendShapeIDs, animationPlaybackStep);
                }

                blinkTimer -= Time.deltaTime;
            }
        }

        private static void UpdateBlendShapeWeight(SkinnedMeshRenderer meshRenderer, int[] ids, float amount)
        {
            // Linked entries with a null renderer or a null id array are skipped instead of
            // throwing.
            if (meshRenderer != null && ids != null)
            {
                int length = ids.Length;

                for (int i = 0; i < length; ++i)
                {
                    meshRenderer.SetBlendShapeWeight(ids[i], amount);
                }
            }
        }
    }
}
