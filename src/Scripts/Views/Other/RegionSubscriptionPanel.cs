/*
 * One region row on the subscription screen. Initialise stores the region and the two callbacks,
 * sets the toggle's starting value, wires the toggle and the button, and shows the no-subscription
 * status. RefreshStatus redraws the name and status from a subscription that may be null. The
 * toggle reports only when switched on, and the button passes the stored region.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
  /// <summary>
  /// One region on the subscription management screen: its name and subscription status, a toggle that chooses it
  /// and a button that opens its subscription.
  /// </summary>
  public class RegionSubscriptionPanel : BritetoBehaviour
  {
    #region Serialized Data
    [SerializeField] private Toggle regionToggle                   = default;
    [SerializeField] private BritetoTextMeshProAddOn regionNameText  = default;
    [SerializeField] private BritetoTextMeshProAddOn statusText      = default;
    [SerializeField] private Button manageSubscriptionButton       = default;
    #endregion

    #region Private Data
    Action<RegionId> manageSubscriptionAction = default;
    Action<RegionId> regionToggledAction      = default;
    #endregion

    #region Interface
    public RegionId RegionId { get; private set; }
    public Toggle RegionToggle => regionToggle;

    public void Initialise(RegionId regionId, bool isDefaultRegion, Action<RegionId> ManageSubscriptionAction, Action<RegionId> RegionToggledAction)
    {
      RegionId = regionId;
      manageSubscriptionAction = ManageSubscriptionAction;
      regionToggledAction = RegionToggledAction;

      // Sets the starting value without raising onValueChanged, so no listener runs for it.
      regionToggle.SetIsOnWithoutNotify(isDefaultRegion);
      regionToggle.onValueChanged.AddListener(RegionToggled);
      manageSubscriptionButton.onClick.AddListener(ManageSubscription);

      RefreshStatus(null, regionId);
    }

    public void RefreshStatus(PremiumSubscription subscription, RegionId regionId)
    {
      // The name's localisation key is "c_" followed by the region id's string form.
      regionNameText.SetText("c_" + regionId);

      // A null subscription shows as NoSubscription; the end date is passed as a format argument
      // only when it has a value.
      SubscriptionStatus status = subscription != null ? subscription.SubscriptionStatus : SubscriptionStatus.NoSubscription;
      if (subscription != null && subscription.SubscriptionEndDateUTC.HasValue)
        statusText.SetText("ui_subscription_status_" + status, subscription.SubscriptionEndDateUTC.Value.ToStringReadableDate());
      else
        statusText.SetText("ui_subscription_status_" + status);
    }
    #endregion

    #region Button Events
    void RegionToggled(bool isOn)
    {
      // Only switching on is reported; switching off calls nothing.
      if (isOn)
        regionToggledAction(RegionId);
    }

    void ManageSubscription()
    {
      manageSubscriptionAction(RegionId);
    }
    #endregion
  }
}
