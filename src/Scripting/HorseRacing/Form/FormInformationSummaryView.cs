/*
 * Component that adds no behaviour beyond its base class: Awake only forwards to the base, and the
 * UpdateScript override does nothing.
 */
using UnityEngine;
using UIWidgets;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using Briteto.ContentLibrary.UIModule;


namespace Briteto.VELNETIX 
{
  public class FormInformationSummaryView : BritetoBehaviour 
  {
    #region MonoBehaviour Callbacks

    protected override void Awake()
    {
      base.Awake();
    }

    #endregion

    #region Overrides

    public override void UpdateScript()
    {
    }

    #endregion
  }
}
