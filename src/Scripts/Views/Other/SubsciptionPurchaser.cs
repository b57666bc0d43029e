using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Briteto.VELNETIX
{
  /// <summary>
  /// Buys the regions' premium subscriptions: through the platform's app store (Unity IAP) on iOS and Android, else through
  /// Chargebee (the callers, with DatabaseManager). The regions' products are the server's (GetRegionSubscriptionProducts),
  /// handed in through SubscriptionProductsInitializedCallback.
  /// </summary>
  public class SubsciptionPurchaser : Singleton<SubsciptionPurchaser>, IStoreListener
  {
    #region Utility
#if UNITY_IOS || UNITY_ANDROID
    public static readonly bool useAppStore = true;
#else
    public static readonly bool useAppStore = false;
#endif

    // ISO 8601 period, e.g. "P1M"
    static readonly Regex IsoPeriod = new Regex(@"^P(\d+)([DWMY])$");

    /// <summary>
    /// The duration of a subscription period, e.g. "month" or "3 months"; the period unit is a day, week, month or year,
    /// by name or first letter
    /// </summary>
    public static string FormatSubscriptionDuration(string numberOfUnits, string period)
    {
      string unit;
      switch (string.IsNullOrEmpty(period) ? ' ' : char.ToUpperInvariant(period[0]))
      {
        case 'D': unit = "day"; break;
        case 'W': unit = "week"; break;
        case 'M': unit = "month"; break;
        case 'Y': unit = "year"; break;
        default: return string.Empty;
      }

      int units;
      if (!int.TryParse(numberOfUnits, out units) || units == 1)
        return unit;

      return units + " " + unit + "s";
    }
    #endregion

    #region Private Data
    Dictionary<RegionId, SubscriptionProduct> subscriptionProducts = new Dictionary<RegionId, SubscriptionProduct>();
    bool subscriptionProductsReceived = false;
    IStoreController storeController = null;

    Action initialiseCallbacks = null;
    Action<InitializationFailureReason> initialiseFailedCallbacks = null;
    Action<PurchaseEventArgs> purchaseSuccessfulCallbacks = null;
    Action<Product, PurchaseFailureReason> purchaseFailedCallbacks = null;
    #endregion

    #region Unity Functions
    protected override void Awake()
    {
      base.Awake();

      if (this == Instance)
        DontDestroy();
    }
    #endregion

    #region Callbacks
    public void AddInitialiseCallback(Action callback)
    {
      initialiseCallbacks += callback;
    }
    public void RemoveInitialiseCallback(Action callback)
    {
      initialiseCallbacks -= callback;
    }
    public void AddInitialiseFailedCallback(Action<InitializationFailureReason> callback)
    {
      initialiseFailedCallbacks += callback;
    }
    public void AddPurchaseCompleteCallbacks(Action<PurchaseEventArgs> purchaseSuccessful, Action<Product, PurchaseFailureReason> purchaseFailed)
    {
      purchaseSuccessfulCallbacks += purchaseSuccessful;
      purchaseFailedCallbacks += purchaseFailed;
    }
    public void RemovePurchaseCompleteCallbacks(Action<PurchaseEventArgs> purchaseSuccessful, Action<Product, PurchaseFailureReason> purchaseFailed)
    {
      purchaseSuccessfulCallbacks -= purchaseSuccessful;
      purchaseFailedCallbacks -= purchaseFailed;
    }
    #endregion

    #region Initialisation
    /// <summary>
    /// Ready to sell: the app store has the products (app store), or the products are known (Chargebee)
    /// </summary>
    public bool IsInitialized()
    {
      return useAppStore ? storeController != null : subscriptionProductsReceived;
    }

    /// <summary>
    /// The server's answer to GetRegionSubscriptionProducts: keeps the regions' products and initialises purchasing
    /// </summary>
    public void SubscriptionProductsInitializedCallback(WWWDataResponse response)
    {
      if (response == null || response.Error != WWWError.None || response.result != (int)WebResults.Basic.HasData)
      {
        initialiseFailedCallbacks?.Invoke(InitializationFailureReason.PurchasingUnavailable);
        return;
      }

      SubscriptionListResponse productList = response.GetJsonData<SubscriptionListResponse>();
      subscriptionProducts = productList?.SubscriptionProducts ?? new Dictionary<RegionId, SubscriptionProduct>();
      subscriptionProductsReceived = true;

      InitializePurchasing();
    }

    /// <summary>
    /// Hands the products to the app store; waits for the products when they are not known yet
    /// </summary>
    public void InitializePurchasing()
    {
      if (IsInitialized() || !subscriptionProductsReceived)
        return;

      ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
      foreach (SubscriptionProduct product in subscriptionProducts.Values)
      {
        if (!string.IsNullOrEmpty(product.ProductName))
          builder.AddProduct(product.ProductName, ProductType.Subscription);
      }

      UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
      storeController = controller;
      initialiseCallbacks?.Invoke();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
      Debug.LogError("SubsciptionPurchaser: store initialisation failed: " + error);
      initialiseFailedCallbacks?.Invoke(error);
    }
    #endregion

    #region Purchasing
    public void BuySubscription(RegionId regionId)
    {
      Product product = GetProductSubscription(regionId);
      if (product == null)
      {
        OnPurchaseFailed(null, storeController == null ? PurchaseFailureReason.PurchasingUnavailable : PurchaseFailureReason.ProductUnavailable);
        return;
      }

      storeController.InitiatePurchase(product);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
    {
      purchaseSuccessfulCallbacks?.Invoke(purchaseEvent);
      return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
      Debug.LogWarning("SubsciptionPurchaser: purchase failed: " + failureReason);
      purchaseFailedCallbacks?.Invoke(product, failureReason);
    }
    #endregion

    #region Products
    /// <summary>
    /// The region's subscription product in the app store (null when the store has none)
    /// </summary>
    public Product GetProductSubscription(RegionId regionId)
    {
      string productName = GetRegionSubProductName(regionId);
      if (storeController == null || productName == null)
        return null;

      return storeController.products.WithID(productName);
    }

    /// <summary>
    /// The region's subscription product (its id in the app store), or null when the region has none
    /// </summary>
    public string GetRegionSubProductName(RegionId regionId)
    {
      SubscriptionProduct product;
      if (!subscriptionProducts.TryGetValue(regionId, out product) || string.IsNullOrEmpty(product.ProductName))
        return null;

      return product.ProductName;
    }

    public string GetProductIdGooglePlay(RegionId regionId)
    {
      SubscriptionProduct product;
      return subscriptionProducts.TryGetValue(regionId, out product) ? product.ProductIdGooglePlay : null;
    }

    public string GetProductIdChargebee(RegionId regionId)
    {
      SubscriptionProduct product;
      if (!subscriptionProducts.TryGetValue(regionId, out product) || string.IsNullOrEmpty(product.ProductIdChargebee))
        return null;

      return product.ProductIdChargebee;
    }

    /// <summary>
    /// The region whose subscription product has this id (in any store), or Invalid
    /// </summary>
    public RegionId GetProductRegion(string productId)
    {
      if (!string.IsNullOrEmpty(productId))
      {
        foreach (KeyValuePair<RegionId, SubscriptionProduct> regionProduct in subscriptionProducts)
        {
          SubscriptionProduct product = regionProduct.Value;
          if (productId == product.ProductName || productId == product.ProductIdGooglePlay ||
              productId == product.ProductIdAppleStore || productId == product.ProductIdChargebee)
            return regionProduct.Key;
        }
      }

      return RegionId.Invalid;
    }

    /// <summary>
    /// The duration of the region's subscription period from the store's product metadata (Google Play gives it as
    /// ISO 8601), or empty when the store gives none
    /// </summary>
    public string GetProductSubscriptionDuration(RegionId regionId, ProductMetadata metadata)
    {
      string period = metadata?.GetGoogleProductMetadata()?.subscriptionPeriod;
      Match match = IsoPeriod.Match(period ?? string.Empty);
      if (!match.Success)
      {
        Debug.LogWarning("SubsciptionPurchaser: no subscription period for the " + regionId + " product");
        return string.Empty;
      }

      return FormatSubscriptionDuration(match.Groups[1].Value, match.Groups[2].Value);
    }
    #endregion
  }
}
