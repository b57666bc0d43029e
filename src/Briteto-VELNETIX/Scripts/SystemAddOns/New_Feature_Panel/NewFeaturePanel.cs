/*
 * Panel that shows one "what's new" feature (localised title, description and image) and slides in
 * and out sideways by animating its anchors. SetContent and SetNoContent set hasContent, which
 * gates StartTransition: a panel without content is never animated. The one exception is an
 * instant hide (duration 0, show false), so an empty panel can still be snapped off screen. Awake
 * places the image on the left or right once, from the serialized rightSideImage flag.
 */
using Briteto.ContentLibrary.UIModule;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
  public class NewFeaturePanel : BritetoBehaviour
  {
    #region Types

    #endregion

    #region Override (MonoBehaviour)

    protected override void Awake()
    {
      base.Awake();

      // Making imageContent the last sibling puts it after the text in layout order, on the right;
      // first sibling puts it on the left.
      if (rightSideImage)
        imageContent.SetAsLastSibling();
      else
        imageContent.SetAsFirstSibling();
    }
    #endregion

    #region Public

    public void SetContent(WhatsNewFeatureList.NewVersionFeatures versionFeature)
    {
      hasContent = true;
      titleText.SetText(versionFeature.TitleLocalisedCode , false);
      descriptionText.SetText(versionFeature.ContentLocalisedCode , false);
      image.sprite = versionFeature.Image;
    }

    public void SetNoContent()
    {
      hasContent = false;
    }

    public void StartTransition(bool show, float duration)
    {
      // Stops any transition already running, so two animations never drive the anchors at once.
      if (transitionRoutine != null)
      {
        TransitionManager.StopTransition(transitionRoutine);
      }
      transitionRoutine = null;

      // Without content, only an immediate hide may move the panel.
      if (hasContent || (duration == 0 && !show))
      {
        Vector2 desiredMinAnchor = slidingTransform.anchorMin;
        Vector2 desiredMaxAnchor = slidingTransform.anchorMax;
        // Shown, the panel spans anchor x 0 to 1 and fills its parent; hidden, it spans 1 to 2,
        // one parent width to the right.
        desiredMinAnchor.x = show ? 0 : 1;
        desiredMaxAnchor.x = show ? 1 : 2;
        if (duration > 0)
        {
          Vector2 startMinAnchor = slidingTransform.anchorMin;
          Vector2 startMaxAnchor = slidingTransform.anchorMax;
          // Showing always starts from -1 to 0, so the panel enters from the left. Hiding starts
          // from the current anchors and exits to the right.
          if (show)
          {
            startMinAnchor.x = -1;
            startMaxAnchor.x = 0;
          }

          // The lerp value runs from 0 to 1 over the duration with smooth easing, and both anchors
          // are interpolated together.
          TransitionManager.StartTransition(this, (lerp) =>
          {
            slidingTransform.anchorMin = Vector2.Lerp(startMinAnchor, desiredMinAnchor, (float)lerp);
            slidingTransform.anchorMax = Vector2.Lerp(startMaxAnchor, desiredMaxAnchor, (float)lerp);
          }, new object[] { 0f, 1f }, duration, TransitionManager.TransitionSmooth, 1);
        }
        else
        {
          // A duration of zero or less snaps straight to the target anchors.
          slidingTransform.anchorMin = desiredMinAnchor;
          slidingTransform.anchorMax = desiredMaxAnchor;
        }
      }
    }

    #endregion

    #region Private

    [SerializeField]
    RectTransform slidingTransform;
    [SerializeField]
    BritetoTextMeshProAddOn titleText;
    [SerializeField]
    BritetoTextMeshProAddOn descriptionText;
    [SerializeField]
    Image image;
    [SerializeField]
    RectTransform imageContent;
    [SerializeField]
    bool rightSideImage;

    bool hasContent;
    Coroutine transitionRoutine;

    #endregion
  }
}
