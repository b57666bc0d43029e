/*
 * Runs a subscription screen that first lists one panel per region and then, for a chosen region,
 * shows a buy, manage or status button backed by SubsciptionPurchaser. Enable shows a fetching
 * state and asks the server for product names. The reply refreshes each panel and reveals the
 * region list, and ManageSubscriptions then opens the subscription view for the region held in
 * subscriptionPanelRegionId, which RefreshDisplay and the purchase handlers read. A purchase goes
 * either through the app store, whose callbacks Start registers, or through a Chargebee hosted
 * page that a coroutine keeps asking the server about. Both routes end in
 * ProcessSubscriptionValidation or OnPurchaseFailed, which switch the purchasing, result,
 * acknowledge and restore canvas groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Newtonsoft.Json;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
  public class ScreenSubscriptionManagement : BritetoScreenMenu
  {
    #region Serialized Data
    [Header("Region Selection")]
    [SerializeField] private RegionSubscriptionPanel regionSubscriptionPanelPrefab = default;
    [SerializeField] private Transform regionSubscriptionPanelParent             = default;
    [SerializeField] private CanvasGroup regionContentCanvasGroup                = default;
    [SerializeField] private BritetoTextMeshProAddOn currentRegionText             = default;
    [SerializeField] private BritetoTextMeshProAddOn changeRegionButtonText        = default;

    [Header("Subscriptions")]
    [SerializeField] private CanvasGroup subscriptionCanvasGroup            = default;
    [SerializeField] private CanvasGroup mainContentCanvasGroup             = default;
    [SerializeField] private CanvasGroup purchasingContentCanvasGroup       = default;
    [SerializeField] private BritetoTextMeshProAddOn purchasingText           = default;
    [SerializeField] private CanvasGroup purchasedContentCanvasGroup        = default;
    [SerializeField] private BritetoTextMeshProAddOn purchasedText            = default;
    [SerializeField] private Button purchaseButton                          = default;
    [SerializeField] private BritetoTextMeshProAddOn purchaseButtonText       = default;
    [SerializeField] private BritetoTextMeshProAddOn subscriptionProductTitle = default;

    [Header("Current Subscription Text")]
    [SerializeField] private BritetoTextMeshProAddOn subscriptionExpirationText = default;
    [SerializeField] private BritetoTextLocalisedArgument storeStringTestArg   = default;

    [Header("Store Response")]
    [SerializeField] private CanvasGroup acknowledgePurchaseCanvasGroup = default;
    [SerializeField] private CanvasGroup restorePurchaseCanvasGroup     = default;
    #endregion

    #region Private Data
    /// <summary>
    /// Shape of the purchased product's receipt JSON; only Store and Payload are passed on to
    /// DatabaseManager.ValidatePurchase.
    /// </summary>
    private class Receipt
    {
      [JsonProperty]
      public string Store { get; private set; }

      [JsonProperty]
      public string TransactionID { get; private set; }

      [JsonProperty]
      public string Payload { get; private set; }
    }
    #endregion

    #region Private Data
    List<RegionSubscriptionPanel> regionSubscriptionPanels = default;
    /// <summary>
    /// currentRegionId is the login region read when product names arrive, while selectedRegionId
    /// follows the toggles; ButtonEvent_ApplyRegionChange compares the two to decide whether a
    /// region change is requested.
    /// </summary>
    RegionId currentRegionId                               = default;
    RegionId selectedRegionId                              = default;

    /// <summary>
    /// Region whose subscription view is open; set only by ManageSubscriptions and read by
    /// RefreshDisplay, the purchase click, PurchaseProduct's caller and the restore handler.
    /// </summary>
    RegionId subscriptionPanelRegionId = default;
    bool goStraightToManageSubscription = default;
    Coroutine awaitChargebeeResponseCoroutine = default;
    /// <summary>
    /// Gate for the Chargebee polling coroutine: true means the last verify call failed or none has
    /// been sent, so the next request may go out.
    /// </summary>
    bool haveReceivedChargebeeResponse = default;
    #endregion

    #region Interface
    #endregion

    #region Utility
    /// <summary>
    /// True selects the app store product path; false selects the server-side Chargebee path, where
    /// only a product name or id is needed.
    /// </summary>
    bool useAppStore => SubsciptionPurchaser.useAppStore;
    #endregion

    #region Unity Functions
    protected override void Awake()
    {
      base.Awake();

      regionSubscriptionPanels = new List<RegionSubscriptionPanel>();
      // Panels must exist before Enable runs, because the product-name reply loops over
      // regionSubscriptionPanels to refresh their statuses.
      InitialiseRegionPanels();

      mainContentCanvasGroup.SetCanvasActive(true);
      purchasingContentCanvasGroup.SetCanvasActive(false);
      purchasedContentCanvasGroup.SetCanvasActive(false);
    }
    void Start()
    {
      SubsciptionPurchaser subscriptionStore = Singleton<SubsciptionPurchaser>.Instance;
      if (subscriptionStore != null)
      {
        // The initialise callback redraws the button once the store is ready, and the failure
        // callback shows the store error; InitializePurchasing is called last so the callbacks are
        // in place before it can report.
        subscriptionStore.AddInitialiseCallback(RefreshDisplay);
        subscriptionStore.AddInitialiseFailedCallback(DisplayStoreError);
        subscriptionStore.AddPurchaseCompleteCallbacks(OnPurchaseSuccessful, OnPurchaseFailed);
        subscriptionStore.InitializePurchasing();
      }
    }
    protected override void OnDestroy()
    {
      base.OnDestroy();
      
      SubsciptionPurchaser sp = Singleton<SubsciptionPurchaser>.Instance;
      // Callbacks are removed only when the store reports itself initialised.
      if (sp != null && sp.IsInitialized())
      {
        sp.RemoveInitialiseCallback(RefreshDisplay);
        sp.RemovePurchaseCompleteCallbacks(OnPurchaseSuccessful, OnPurchaseFailed);
      }
    }
    public override void Enable(bool instant = false)
    {
      base.Enable(instant);
      // Cleared on every plain Enable, so the jump to the subscription view happens only when
      // EnableWithData supplies true.
      goStraightToManageSubscription = false;

      // Set default content states
      regionContentCanvasGroup.SetCanvasActive(false);
      mainContentCanvasGroup.SetCanvasActive(false);
      subscriptionCanvasGroup.SetCanvasActive(true);
      purchasingContentCanvasGroup.SetCanvasActive(true);
      purchasingText.SetText("UI_iap_fetching_products");
      purchasedContentCanvasGroup.SetCanvasActive(false);
      acknowledgePurchaseCanvasGroup.SetCanvasActive(false);
      restorePurchaseCanvasGroup.SetCanvasActive(false);

      // Request product names from database
      DatabaseManager.GetRegionSubscriptionProducts(SubscriptionProductNamesRefreshed);
    }
    void SubscriptionProductNamesRefreshed(WWWDataResponse response)
    {
      SubsciptionPurchaser store = Singleton<SubsciptionPurchaser>.Instance;
      if (store != null)
      {
        // Hands the product list to the store before any panel or button is refreshed, since
        // RefreshDisplay later asks the store for per-region products and names.
        store.SubscriptionProductsInitializedCallback(response);
      }

      RefreshSubscriptionStatuses();

      regionContentCanvasGroup.SetCanvasActive(true);
      subscriptionCanvasGroup.SetCanvasActive(false);
      purchasingContentCanvasGroup.SetCanvasActive(false);

      currentRegionId = DatabaseManager.LoginRegionId;
      if (currentRegionText != null)
        currentRegionText.SetFormatArg(0, "c_" + currentRegionId, true);
      // Selects the login region's toggle, which also sets selectedRegionId and the change-region
      // button label.
      SetRegionToggle(currentRegionId);

      if (goStraightToManageSubscription)
      {
        // Set from EnableWithData, this opens the login region's subscription view directly
        // instead of leaving the user on the region list.
        ManageSubscriptions(DatabaseManager.LoginRegionId);
      }
    }
    public override void EnableWithData(object data, bool instant = false)
    {
      base.EnableWithData(data, instant);
      // The flag is set after the base call and read later, when the product-name reply arrives;
      // unboxing requires data to be a boxed bool, and any other value or null throws.
      goStraightToManageSubscription = (bool)data;
    }
    #endregion

    #region Button Events
    /// <summary>
    /// Picks the button label and interactivity for subscriptionPanelRegionId from two inputs:
    /// whether the store is initialised and whether the profile's subscription for that region is
    /// still current.
    /// </summary>
    void RefreshDisplay()
    {
      bool inAppPaymentAvailable = false;
      bool renewalAvailable = false;
      string storeName = null;
      
      SubsciptionPurchaser store = Singleton<SubsciptionPurchaser>.Instance;
      if (store != null)
      {
        inAppPaymentAvailable = store.IsInitialized();
      }

      Profile profile = ProfileManager.Active;
      if (profile != null)
      {
        ZallafenUserAccount profileAccount = profile.UserAccountDetails;
        if (profileAccount != null)
        {
          PremiumSubscription subscription = profileAccount.GetSubscription(subscriptionPanelRegionId);
          if (subscription != null)
          {
            if(subscription.SubscriptionEndDateUTC.HasValue)
            {
                // A subscription counts as current when its end date is now or later, or when it
                // is on hold or paused even if the date has passed; without an end date it is
                // never current.
                renewalAvailable = subscription.SubscriptionEndDateUTC.Value >= DateTime.UtcNow || 
                                    subscription.SubscriptionStatus == SubscriptionStatus.Hold || 
                                    subscription.SubscriptionStatus == SubscriptionStatus.Paused;
            }
            if (store != null && !string.IsNullOrEmpty(subscription.StoreName))
            {
              storeName = subscription.StoreName;
            }
          }
        }
      }

      subscriptionProductTitle.SetText("");
      if (inAppPaymentAvailable)
      {
        bool subscriptionAvailable = false;
        Product subscriptionProduct = null;
        if (useAppStore)
        {
          subscriptionProduct = store.GetProductSubscription(subscriptionPanelRegionId);
          subscriptionAvailable = subscriptionProduct != null;
        }
        else
        {
          subscriptionAvailable = store.GetRegionSubProductName(subscriptionPanelRegionId) != null;
        }
        // No product for the region means no purchase is offered, so the button is disabled with
        // the complimentary label and the title stays empty.
        if (subscriptionAvailable == false)
        {
          purchaseButtonText.SetText("ui_iap_subscription_complimentary");
          purchaseButton.interactable = false;
          return;
        }

        // Set product title
        if (useAppStore)
        {
          string productTitle = subscriptionProduct.metadata.localizedTitle;
          subscriptionProductTitle.SetText(productTitle);
        }

        if (renewalAvailable == true)
        {
          // A current subscription made through one of the three store names the click handler can
          // manage gets an active Manage button; any other store name only shows a disabled active
          // label.
          if (storeName == "AppleAppStore" || storeName == "GooglePlay" || storeName == "Chargebee")
          {
            purchaseButtonText.SetText("ui_iap_subscription_Manage");
            purchaseButton.interactable = true;
          }
          else
          {
            purchaseButtonText.SetText("ui_iap_subscription_active");
            purchaseButton.interactable = false;
          }
          return;
        }
        else
        {
          if (useAppStore)
          {
            string subscriptionDurationDisplay = store.GetProductSubscriptionDuration(subscriptionPanelRegionId, subscriptionProduct.metadata);
            purchaseButtonText.SetText("ui_iap_subscription_buy", subscriptionProduct.metadata.localizedPriceString, subscriptionDurationDisplay);
          }
          else
          {
            // The Chargebee path has no store metadata, so price and duration arguments are left
            // empty.
            purchaseButtonText.SetText("ui_iap_subscription_buy", "", "");
          }
          purchaseButton.interactable = true;
        }
      }
      else
      {
        // When the store is not initialised the button stays pressable so a tap reaches the
        // initialisation branch of PurchaseSubcription_OnClick.
        purchaseButton.interactable = true;
        purchaseButtonText.SetText("ui_iap_store_unavaliable");
      }
    }
    void RefreshSubscriptionStatuses()
    {
      Profile profile = ProfileManager.Active;
      if (profile != null)
      {
        ZallafenUserAccount account = profile.UserAccountDetails;
        if (account != null)
        {
          for (int i = 0; i < regionSubscriptionPanels.Count; i++)
          {
            RegionSubscriptionPanel regionPanel = regionSubscriptionPanels[i];
            // Looks up the subscription for each panel's own region; a panel with no subscription
            // receives null.
            PremiumSubscription subscription = regionPanel != null ? account.GetSubscription(regionPanel.RegionId) : null;
            regionPanel.RefreshStatus(subscription, regionPanel.RegionId);
          }
        }
      }
    }
    /// <summary>
    /// Only NoProductsAvailable disables the button; any other failure leaves it enabled with the
    /// store-unavailable label so it can be pressed again.
    /// </summary>
    void DisplayStoreError(InitializationFailureReason error)
    {
      switch (error)
      {
        case InitializationFailureReason.NoProductsAvailable:
          purchaseButtonText.SetText("ui_iap_subscription_unavaliable");
          purchaseButton.interactable = false;
          break;

        default:
          purchaseButton.interactable = true;
          purchaseButtonText.SetText("ui_iap_store_unavaliable");
          break;
      }
    }
    /// <summary>
    /// Called by a region panel (passed in InitialiseRegionPanels) or by the direct jump; it must
    /// store the region before RefreshDisplay, which reads subscriptionPanelRegionId.
    /// </summary>
    void ManageSubscriptions(RegionId regionId)
    {
      regionContentCanvasGroup.SetCanvasActive(false);

      subscriptionCanvasGroup.SetCanvasActive(true);
      mainContentCanvasGroup.SetCanvasActive(true);
      subscriptionPanelRegionId = regionId;
      RefreshDisplay();
    }
    public void PurchaseSubcription_OnClick()
    {
      // A guest cannot buy: the session ends, the login scene is loaded with sign-up and subscribe
      // flags set, and the login region is switched to the region being viewed.
      if (ProfileManager.Active.UserAccountDetails.Guest)
      {
        SessionManager.EndSession();

        GameManager.Instance.goStraightToSignUpScreen = true;
        DatabaseManager.LoginRegion = DatabaseManager.GetRegion(subscriptionPanelRegionId);
        GameManager.Instance.goStraightToSubscribeScreen = true;
        Briteto.ContentLibrary.BritetoSceneManager.Instance.LoadScene("SCN_Login", 0.25f);
      }
      else
      {
        Profile profile = ProfileManager.Active;
        if (profile != null)
        {
          ZallafenUserAccount profileAccount = profile.UserAccountDetails;
          if (profileAccount != null)
          {
              PremiumSubscription subscription = profileAccount.GetSubscription(subscriptionPanelRegionId);
              if (subscription != null && subscription.HasPremiumSubscription)
              {
                bool manageSubscription = false;
                // Same currency test as RefreshDisplay, so a Manage label leads here; an active
                // flag alone is not enough without an end date.
                if (subscription.SubscriptionEndDateUTC.HasValue)
                {
                    var date = subscription.SubscriptionEndDateUTC.Value;
                    manageSubscription = date >= DateTime.UtcNow || 
                                    subscription.SubscriptionStatus == SubscriptionStatus.Hold || 
                                    subscription.SubscriptionStatus == SubscriptionStatus.Paused;
                }
                
                if (manageSubscription == true)
                {
                  // Each known store returns to the region list and opens that store's own
                  // management page; with any other store name no case matches, yet the method
                  // still returns without buying.
                  switch (subscription.StoreName)
                  {
                    case "AppleAppStore":
                      ButtonEvent_ReturnToRegionSelect();
                      Application.OpenURL("https://apps.apple.com/account/subscriptions");
                      break;

                    case "GooglePlay":
                      ButtonEvent_ReturnToRegionSelect();

                      string productId = Singleton<SubsciptionPurchaser>.Instance.GetProductIdGooglePlay(subscriptionPanelRegionId);
                      string bundleId = "com.lormenia.alvatia";
                      Application.OpenURL("https://play.google.com/store/account/subscriptions?sku=" + productId + "&package=" + bundleId);
                      break;

                    case "Chargebee":
                      ButtonEvent_ReturnToRegionSelect();

                      // The Chargebee portal address comes from the server, so it is opened in
                      // OpenChargebeePortalURI when the reply arrives.
                      DatabaseManager.GetChargebeePortalURI(OpenChargebeePortalURI);
                      break;
                  }
                  return;
                }
              }
          }
        }

        SubsciptionPurchaser store = Singleton<SubsciptionPurchaser>.Instance;
        if (store != null)
        {
          // The Chargebee path does not need the app store initialised; the app store path first
          // starts initialisation and disables the button until the initialise callback redraws
          // it.
          if (store.IsInitialized() || useAppStore == false)
          {
            PurchaseProduct(subscriptionPanelRegionId);
          }
          else
          {
            store.InitializePurchasing();
            purchaseButtonText.SetText("ui_iap_store_initialising");
            purchaseButton.interactable = false;
          }
        }
      }
    }
    /// <summary>
    /// Shows the purchasing state, then either asks the app store to buy, with the result coming
    /// through the callbacks registered in Start, or asks the server to create a Chargebee purchase
    /// whose hosted page is opened in OpenChargebeeHostedURL.
    /// </summary>
    void PurchaseProduct(RegionId regionId)
    {
      SubsciptionPurchaser store = Singleton<SubsciptionPurchaser>.Instance;
      if (store != null)
      {
        mainContentCanvasGroup.SetCanvasActive(false);
        purchasingContentCanvasGroup.SetCanvasActive(true);
        purchasingText.SetText("UI_iap_purchasing");

        if(useAppStore)
        {
          store.BuySubscription(regionId);
        }
        else
        {
          string subscriptionProductIdChargebee = null;
          subscriptionProductIdChargebee = store.GetProductIdChargebee(regionId);
          if(subscriptionProductIdChargebee == null)
          {
            // With no Chargebee id for the region the attempt fails at once as ProductUnavailable,
            // replacing the purchasing state with the failure text.
            OnPurchaseFailed(PurchaseFailureReason.ProductUnavailable);
            return;
          }
          DatabaseManager.PurchaseChargebeeSubscription(subscriptionProductIdChargebee, OpenChargebeeHostedURL);
        }
      }
    }
    void OpenChargebeeHostedURL(WWWDataResponse response)
    {
      switch((WebResults.Basic)response.result)
      {
        case WebResults.Basic.Successful:
          ChargebeeHostedPageResponse hostedPageResponse = JsonConvert.DeserializeObject<ChargebeeHostedPageResponse>(response.data);
          Application.OpenURL(hostedPageResponse.Url);
          // The hosted page id is kept for polling, since the purchase finishes outside the app
          // and the screen only learns of it by asking the server.
          awaitChargebeeResponseCoroutine = StartCoroutine(AwaitChargebeeHostedPageResponse(hostedPageResponse.Id));
          break;
        default:
          Debug.LogError("Purchase failed");
          OnPurchaseFailed(PurchaseFailureReason.Unknown);
          break;
      }
      Debug.LogError(string.Format("response error: {0}",response.Error));
    }

    void OpenChargebeePortalURI(WWWDataResponse response)
    {
      if(response == null)
      {
        
        return;
      }
      Application.OpenURL(response.data);
    }

    /// <summary>
    /// Sends one verify request, waits 2 s, then checks the gate every frame, so requests never
    /// overlap: a failed reply at 0.5 s reopens the gate and the next request leaves at 2 s, while
    /// a slow failed reply at 3 s sends the next one on the following frame.
    /// </summary>
    IEnumerator AwaitChargebeeHostedPageResponse(string hostedPageId)
    {
      haveReceivedChargebeeResponse = true;
      while(true)
      {
        if(haveReceivedChargebeeResponse)
        {
          haveReceivedChargebeeResponse = false;
          DatabaseManager.VerifyChargebeePurchase(hostedPageId, OnChargebeePurchaseResponse);
          yield return new WaitForSeconds(2f);
        }
        else
        {
          yield return null;
        }
      }
    }
    void OnChargebeePurchaseResponse(WWWDataResponse response)
    {
      switch((WebResults.Basic)response.result)
      {
        case WebResults.Basic.Successful:
        // Both a successful and a False reply end the polling; the result is set to 3 because
        // ProcessSubscriptionValidation only parses the subscription data for that code, then the
        // app window is brought back to the foreground.
        case WebResults.Basic.False:
          Debug.LogError("Purchase successful");
          if(awaitChargebeeResponseCoroutine != null)
          {
            StopCoroutine(awaitChargebeeResponseCoroutine);
            awaitChargebeeResponseCoroutine = null;
          }
          response.result = 3;
          ProcessSubscriptionPurchased(response);
          Briteto.ContentLibrary.WindowManagement.ForegroundUnity();
          break;
        default:
          // Any other result reopens the gate so the coroutine sends another verify request.
          haveReceivedChargebeeResponse = true;
          break;
      }
      Debug.LogError(string.Format("Response error: {0}",response.Error));
    }

    void OnPurchaseSuccessful(PurchaseEventArgs args)
    {
      acknowledgePurchaseCanvasGroup.SetCanvasActive(true);
      restorePurchaseCanvasGroup.SetCanvasActive(false);

      RegionId regionIdFromProductId = RegionId.Invalid;
      // The region is read back from the product id rather than from subscriptionPanelRegionId; an
      // unrecognised id skips validation and shows an unknown-product failure.
      regionIdFromProductId = Singleton<SubsciptionPurchaser>.Instance.GetProductRegion(args.purchasedProduct.definition.id);
      if (regionIdFromProductId != RegionId.Invalid)
      {
        purchasingText.SetText("UI_iap_validatingPurchase");
        Receipt receipt = JsonConvert.DeserializeObject<Receipt>(args.purchasedProduct.receipt);
        // The receipt's Store and Payload go to the server for validation, and the result is shown
        // by ProcessSubscriptionPurchased.
        DatabaseManager.ValidatePurchase(regionIdFromProductId, args.purchasedProduct.definition.id, receipt.Store, receipt.Payload, ProcessSubscriptionPurchased);
      }
      else
      {
        purchasingContentCanvasGroup.SetCanvasActive(false);
        purchasedContentCanvasGroup.SetCanvasActive(true);
        purchasedText.SetText("ui_iap_purchase_failed\nui_iap_failedreason_unknownproduct");
        Debug.LogError(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
      }
    }
    /// <summary>
    /// Overload used as the store's purchase-failed callback; it shows the same text and buttons as
    /// the single-argument version.
    /// </summary>
    void OnPurchaseFailed(Product args, PurchaseFailureReason failureReason)
    {
      purchasingContentCanvasGroup.SetCanvasActive(false);
      purchasedContentCanvasGroup.SetCanvasActive(true);
      if (failureReason == PurchaseFailureReason.UserCancelled)
      {
        purchasedText.SetText("ui_iap_failreason_userCancelled");
      }
      else
      {
        purchasedText.SetText("UI_iap_purchase_failed\nui_iap_failreason_" + failureReason.ToString());
      }
      // A DuplicateTransaction failure shows the restore group in place of the acknowledge group,
      // letting the user revalidate the existing receipt.
      acknowledgePurchaseCanvasGroup.SetCanvasActive(failureReason != PurchaseFailureReason.DuplicateTransaction);
      restorePurchaseCanvasGroup.SetCanvasActive(failureReason == PurchaseFailureReason.DuplicateTransaction);
    }

    void OnPurchaseFailed(PurchaseFailureReason failureReason)
    {
      purchasingContentCanvasGroup.SetCanvasActive(false);
      purchasedContentCanvasGroup.SetCanvasActive(true);
      if (failureReason == PurchaseFailureReason.UserCancelled)
      {
        purchasedText.SetText("ui_iap_failreason_userCancelled");
      }
      else
      {
        purchasedText.SetText("UI_iap_purchase_failed\nui_iap_failreason_" + failureReason.ToString());
      }
      acknowledgePurchaseCanvasGroup.SetCanvasActive(failureReason != PurchaseFailureReason.DuplicateTransaction);
      restorePurchaseCanvasGroup.SetCanvasActive(failureReason == PurchaseFailureReason.DuplicateTransaction);
    }

    void ProcessSubscriptionPurchased(WWWDataResponse response)
    {
      ProcessSubscriptionValidation(response, "ui_iap_successful", "ui_iap_purchase_failed");
    }
    void ProcessSubscriptionRestored(WWWDataResponse response)
    {
      ProcessSubscriptionValidation(response, "ui_iap_restored", "ui_iap_restore_failed");
    }
    /// <summary>
    /// Shared by purchase and restore, which differ only in the success and failure text keys;
    /// every path ends with the result group and acknowledge button showing.
    /// </summary>
    void ProcessSubscriptionValidation(WWWDataResponse response, string successfulString, string failString)
    {
      purchasingContentCanvasGroup.SetCanvasActive(false);
      purchasedContentCanvasGroup.SetCanvasActive(true);
      acknowledgePurchaseCanvasGroup.SetCanvasActive(true);
      restorePurchaseCanvasGroup.SetCanvasActive(false);
      if(response.result == 3)
      {
        SubscriptionResponse subscriptionResponse = response.GetJsonData<SubscriptionResponse>();
        // Null data, an error status or an expired status all count as failure; for null data the
        // switch below matches no case and the general validation error stays.
        if (subscriptionResponse == null || subscriptionResponse.Status.IsError() || subscriptionResponse.Status.IsExpired())
        {
          // General error
          string errorString = "ui_iap_failreason_ValidationError";

          // Server provided subscription failure response
          switch (subscriptionResponse?.Status)
          {
            case SubscriptionStatus.Unknown:
            case SubscriptionStatus.RecieptAlreadyValidated:
              errorString = "ui_iap_failreason_validation_confirmReciept";
              break;

            case SubscriptionStatus.Expired:
            case SubscriptionStatus.Inactive:
              errorString = "ui_iap_failreason_validation_subscriptionExpired";
              break;

            case SubscriptionStatus.SubscriptionInUse:
              errorString = "ui_iap_failreason_validation_subscriptionInUse";
              break;

            case SubscriptionStatus.InternalError:
            case SubscriptionStatus.ProductIDError:
              errorString = "ui_iap_failreason_validation_confirmReciept";
              break;
          }

          purchasedText.SetText(failString + "\n" + errorString);
        }
        else
        {
          // On success the profile's premium details are updated first so RefreshDisplay reads the
          // new end date and store, turning the button into Manage or active.
          purchasedText.SetText(successfulString, response.result.ToString());
          ProfileManager.Active.UpdatePremiumDetails(subscriptionResponse.Region_id, subscriptionResponse.Status, subscriptionResponse.Provider, subscriptionResponse.ExpirationTimeUtc.Value);
          RefreshDisplay();

          if (subscriptionResponse.Status.IsActive())
          {
            EventDataManager eventDataManager = Singleton<EventDataManager>.Instance;
            if (eventDataManager != null)
              eventDataManager.RequestCurrentMeetings();
          }
        }
      }
      else
      {
        purchasedText.SetText(failString + "\nui_iap_failreason_ValidationError");
      }
    }

    public void ButtonEvent_PurchaseCompleteAcknowledged()
    {
      Profile profile = ProfileManager.Active;
      if (profile != null)
      {
        ZallafenUserAccount account = profile.UserAccountDetails;
        // Closes the screen only when the account now has an active premium subscription;
        // otherwise the result group is hidden and the main content shown again.
        if (account != null && account.IsPremiumSubscriptionActive)
        {
          Disable();
        }
      }

      acknowledgePurchaseCanvasGroup.SetCanvasActive(false);
      purchasedContentCanvasGroup.SetCanvasActive(false);
      mainContentCanvasGroup.SetCanvasActive(true);
    }
    void ButtonEvent_RestoreSubscription()
    {
      RegionId regionIdFromProductId = subscriptionPanelRegionId;
      
      SubsciptionPurchaser store = Singleton<SubsciptionPurchaser>.Instance;
      if (store != null)
      {
        // Restore needs a product that already holds a receipt; otherwise only the restore-failed
        // text is set and no request is sent.
        string subscriptionProductId = store.GetRegionSubProductName(regionIdFromProductId);
        Product subscriptionProduct = store.GetProductSubscription(regionIdFromProductId);
        if (subscriptionProduct != null && subscriptionProduct.hasReceipt)
        {
          Receipt receipt = JsonConvert.DeserializeObject<Receipt>(subscriptionProduct.receipt);
          // The validation reply arrives in ProcessSubscriptionRestored, which swaps the restoring
          // state shown below for the result.
          DatabaseManager.ValidatePurchase(regionIdFromProductId, subscriptionProductId, receipt.Store, receipt.Payload, ProcessSubscriptionRestored);

          purchasedContentCanvasGroup.SetCanvasActive(false);
          purchasingContentCanvasGroup.SetCanvasActive(true);
          purchasingText.SetText("UI_iap_restoring");
          return;
        }
      }
      purchasedText.SetText("UI_iap_restore_failed");
    }
    public void ButtonEvent_ReturnToRegionSelect()
    {
      // Panel statuses are refreshed before the region list is shown, so a purchase or change made
      // in the subscription view appears on its panel.
      RefreshSubscriptionStatuses();
      regionContentCanvasGroup.SetCanvasActive(true);
      subscriptionCanvasGroup.SetCanvasActive(false);
    }

    void InitialiseRegionPanels()
    {
      // Builds panels for region ids 1 and 2 (i + 1 for i = 0 and 1); the panel whose id equals
      // the login region is marked as the default.
      int regionCount = 2;

      for (int i = 0; i < regionCount; i++)
      {
        RegionSubscriptionPanel panel = Instantiate(regionSubscriptionPanelPrefab, regionSubscriptionPanelParent);
        if (panel != null)
        {
          RegionId regionId = (RegionId)(i + 1);
          bool isDefaultRegion = DatabaseManager.LoginRegionId == regionId;
          panel.Initialise(regionId, isDefaultRegion, ManageSubscriptions, SetRegionToggle);
          regionSubscriptionPanels.Add(panel);
        }
      }
    }

    /// <summary>
    /// Keeps exactly one toggle on: each panel's toggle is on only if its region equals the
    /// selected one.
    /// </summary>
    void SetRegionToggle(RegionId toggledRegionId)
    {
      selectedRegionId = toggledRegionId;
      for (int i = 0, count = regionSubscriptionPanels.Count; i < count; i++)
      {
        RegionSubscriptionPanel regionPanel = regionSubscriptionPanels[i];
        if (regionPanel != null)
        {
          bool isOn = toggledRegionId == regionPanel.RegionId;
          // SetIsOnWithoutNotify changes the toggle without raising its change event, so adjusting
          // the other panels does not trigger their handlers.
          if (regionPanel.RegionToggle.isOn != isOn)
            regionPanel.RegionToggle.SetIsOnWithoutNotify(isOn);
        }
      }

      // The label shows going back when the login region is selected and changing region
      // otherwise, matching whether ButtonEvent_ApplyRegionChange will request a change.
      if (toggledRegionId == DatabaseManager.LoginRegionId)
        changeRegionButtonText.SetText("ui_backtoform");
      else
        changeRegionButtonText.SetText("ui_changeregion");
    }

    /// <summary>
    /// Runs once the server reply for the region change arrives, whatever its result: cached event,
    /// result and race-time data for the old region are cleared, the login region is set to the
    /// selection, and the portrait scene is reloaded.
    /// </summary>
    private void SetRegionIdResponse(WWWDataResponse response)
    {
      Singleton<EventDataManager>.Instance.ClearDownloadCache();
      Singleton<EventDataManager>.Instance.ClearSubscribedEvents();
      Singleton<RaceResultsManager>.Instance.ClearWatchingForResults();
      Singleton<TimeManager>.Instance.ClearRaceStartTimeRequests();

      Singleton<OddsManager>.Instance.RequestAllOddVendors();

      // Changing region set the expected region and refresh the form
      DatabaseManager.LoginRegion = DatabaseManager.GetRegion(selectedRegionId);

      Singleton<OddsManager>.Instance.RequestNewVendorsList();   
      Briteto.ContentLibrary.BritetoSceneManager.Instance.LoadScene(GameConstants.SCENE_NAME_UPDATEDPORTRAIT, 0.25f);
    }

    public void ButtonEvent_ApplyRegionChange()
    {
      Disable();

      // Choosing the current region only closes the screen; a different one shows the login
      // window's load screen and asks the server to switch before anything is reloaded.
      if (selectedRegionId != currentRegionId)
      {
        // Clear any cached event data
        EventDataManager eventDataManager = Singleton<EventDataManager>.Instance;
        if (eventDataManager != null)
          eventDataManager.ClearDownloadCache();

        // Disable login window and show loading indicator
        ScreenManagerTormeTia loginWindow = ScreenManagerTormeTia.Instance;
        if (loginWindow != null)
        {
          DatabaseManager.LoginRegion = DatabaseManager.GetRegion(selectedRegionId);
          loginWindow.ShowLoadScreen();
        }

        // Request database change, will reload profile for new region and access DB in that region after
        DatabaseManager.RequestSetRegionId(selectedRegionId, SetRegionIdResponse);
      }
    }
    /// <summary>
    /// Runs when the app regains focus: only if the screen is enabled and the region list is
    /// interactable, it renews the profile's subscription and re-enables the screen, which fetches
    /// product names and refreshes every panel again.
    /// </summary>
    void RefreshSubscriptionsOnReturnToApp()
    {
      if (!Enabled)
        return;

      if (regionContentCanvasGroup.interactable == false)
        return;

      Profile profile = ProfileManager.Active;
      if (profile == null)
        return;

      // Refresh profile on tablet, profile data can be modified by phone
      profile.UserAccountDetails.RenewCurrentSubscription(true);

      Enable(true);
    }

    void OnApplicationFocus(bool hasFocus)
    {
      if (hasFocus)
        RefreshSubscriptionsOnReturnToApp();
    }
    #endregion
  }
}
