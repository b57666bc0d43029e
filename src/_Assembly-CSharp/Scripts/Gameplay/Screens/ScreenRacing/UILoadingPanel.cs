/*
 * Shows download progress. SetVisible shows or hides the panel's canvas group and resets progress
 * to zero on showing; UpdateProgress draws the bar and the percentage. The bar and the text are
 * each optional.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Panel shown while something downloads, with its progress as a bar and a percentage.
    /// </summary>
    public class UILoadingPanel : BritetoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup = null;

        [SerializeField]
        private RectTransform progressBar = null;

        [SerializeField]
        private BritetoTextMeshProAddOn progressText = null;

        public void SetVisible(bool visible)
        {
            canvasGroup.SetCanvasActive(visible);
            if (visible)
            {
                UpdateProgress(0f);
            }
        }

        /// <param name="percent">Progress from 0 to 1.</param>
        public void UpdateProgress(float percent)
        {
            // Out-of-range values are clamped, so 1.3 shows a full bar and 100%.
            percent = Mathf.Clamp01(percent);

            if (progressBar != null)
            {
                // The bar fills by its x scale, so its pivot decides the side it grows from.
                progressBar.localScale = new Vector3(percent, 1f, 1f);
            }

            if (progressText != null)
            {
                // 0.456 becomes 45.6, rounds to 46 and shows as 46%.
                progressText.SetText("{0}%", Mathf.RoundToInt(percent * 100f).ToString());
            }
        }
    }
}
