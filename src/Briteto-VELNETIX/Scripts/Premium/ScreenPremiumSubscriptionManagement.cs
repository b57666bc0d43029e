/*
 * Menu screen for premium subscriptions, exposing a purchase entry point plus Unity IAP callbacks
 * that receive the purchased Product or the failure reason.
 */
using UnityEngine;

using Briteto.ContentLibrary.UIModule;
using UnityEngine.Purchasing;

namespace Briteto.VELNETIX
{
  public class ScreenPremiumSubscriptionManagement : BritetoScreenMenu
  {
    bool isPurchasingProduct = false;

    public void PurchasePremium()
    {
    }
    public void OnPurchaseComplete(Product product)
    {
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
    }
  }
}
