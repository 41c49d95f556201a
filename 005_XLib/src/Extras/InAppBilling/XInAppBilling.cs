/*
 * Keeps process-wide in-app billing state behind a static facade that a platform layer drives.
 * Callers set the public key and product lists with Init, then request purchases or refreshes,
 * which go to NativeInAppBilling when one is assigned. The platform layer reports progress through
 * the setup and inventory callbacks. These update the three status properties and the item lists,
 * then post a BillingEvent to the UI thread. Once setup has succeeded, each device resume triggers
 * an inventory refresh.
 */
namespace XLib.Extras.InAppBilling
{
  public static class XInAppBilling
  {
    public static string Cat = "InAppBilling";

    /// <summary>
    /// Platform billing back end; while it is null, purchase and refresh requests are silently
    /// dropped.
    /// </summary>
    public static INativeInAppBilling NativeInAppBilling { get; set; }

    public static string Base64EncodedPublicKey = null;

    /// <summary>
    /// These references are readonly, so Init refills the lists in place instead of replacing them,
    /// and any holder of a list sees the new IDs.
    /// </summary>
    public static readonly List<String> InAppProductIds = new();
    public static readonly List<String> SubsProductIds = new();

    /// <summary>
    /// Replaced wholesale by the inventory success callbacks, which store the caller's list itself
    /// rather than a copy.
    /// </summary>
    public static List<XInAppBillingPurchase> PurchasedItems = new();
    public static List<XInAppBillingItem> AvailableItems = new();

    public static string BillingServiceStatus = null;

    public static XInAppBillingStatus IabStatus { get; private set; } = XInAppBillingStatus.Uninitialised;
    /// <summary>
    /// The two inventory statuses change together on InventoryInitialising and
    /// PurchasedInventoryFailed, but AvailableInventoryFailed changes only AvailableItemsStatus.
    /// </summary>
    public static XInAppBillingStatus PurchasedItemsStatus { get; private set; } = XInAppBillingStatus.Uninitialised;
    public static XInAppBillingStatus AvailableItemsStatus { get; private set; } = XInAppBillingStatus.Uninitialised;

    public static string IabError = null;
    ///////////////////////////////////////////////////////////////////////////
    // Constructor and Static constructor

    static XInAppBilling()
    {
      // Subscribed when the class is first used, so callers need no setup for resume refreshes.
      XPlatform.DeviceResume += Instance_DeviceResume;
    }

    public static void Init(string base64EncodedPublicKey, string[] inAppProducts, string[] subsProducts)
    {
      Base64EncodedPublicKey = base64EncodedPublicKey;

      // Clear followed by AddRange replaces the earlier IDs, so a second Init does not pile up
      // duplicates; a null array makes AddRange throw after the key is already stored.
      InAppProductIds.Clear();
      InAppProductIds.AddRange(inAppProducts);

      SubsProductIds.Clear();
      SubsProductIds.AddRange(subsProducts);
    }

    ///////////////////////////////////////////////////////////////////////////

    static void Instance_DeviceResume()
    {
      // Refreshes only after setup has succeeded; a resume during Initialising or after Failed
      // requests nothing.
      if (IabStatus == XInAppBillingStatus.Initialised)
        RefreshInventoryAsync();
    }

    ///////////////////////////////////////////////////////////////////////////

    public static void BeginPurchaseAsync(string productId, string offerToken = null)
    {
      NativeInAppBilling?.PurchaseAsync(productId, offerToken);
    }

    public static void RefreshInventoryAsync()
    {
      NativeInAppBilling?.RefreshInventoryAsync();
    }

    public static bool IsPurchased(string productId)
    {
      XInAppBillingPurchase purchase = GetPurchasedItem(productId);
      // A purchase counts only when it is found, no longer pending and verified. A pending or
      // unverified entry gives false even though GetPurchasedItem returns it.
      return purchase != null && !purchase.IsPending && purchase.IsVerified;
    }

    /// <summary>
    /// Returns the first item whose ProductId is equal under ordinal, case-sensitive string
    /// comparison, or null when the list is null or has no match.
    /// </summary>
    public static XInAppBillingPurchase GetPurchasedItem(string productId)
    {
      if (PurchasedItems != null)
        foreach (var item in PurchasedItems)
          if (item.ProductId == productId)
            return item;
      return null;
    }

    public static XInAppBillingItem GetAvailableItem(string productId)
    {
      if (AvailableItems != null)
        foreach (var item in AvailableItems)
          if (item.ProductId == productId)
            return item;
      return null;
    }

    // IAB event handlers

    public static event EventHandler<XInAppBillingEventArgs> BillingEvent;

    /// <summary>
    /// Each setup callback sets IabStatus before posting the event, so handlers read the new
    /// status.
    /// </summary>
    public static void IabSetupStarting()
    {
      IabStatus = XInAppBillingStatus.Initialising;
      NotifyEvent(XInAppBillingEvent.IabStatusChanged);
    }

    public static void IabSetupFailed(string message)
    {
      // A message containing ServiceUnavailable is not logged at all. Other messages are logged as
      // info on the Android emulator and as errors elsewhere. The message must not be null, since
      // Contains is called on it.
      if (!message.Contains("ServiceUnavailable"))
      {
        if (XPlatform.IsAndroidEmulator)
          XLog.Info(message);
        else
          // This can be BillingResponse.FeatureNotSupported - so not an error
          XLog.Log(XLogLevel.Error, message, null);
      }

      // The status becomes Failed whether or not the message was logged, and the message travels
      // in the event args.
      IabStatus = XInAppBillingStatus.Failed;
      NotifyEvent(XInAppBillingEvent.IabStatusChanged, message);
    }

    public static void IabSetupSucceeded()
    {
      IabStatus = XInAppBillingStatus.Initialised;
      NotifyEvent(XInAppBillingEvent.IabStatusChanged);
    }

    public static void IabShutdown()
    {
      IabStatus = XInAppBillingStatus.Uninitialised;
      NotifyEvent(XInAppBillingEvent.IabStatusChanged);
    }

    // Inventory event handlers

    public static void InventoryInitialising()
    {
      PurchasedItemsStatus = XInAppBillingStatus.Initialising;
      AvailableItemsStatus = XInAppBillingStatus.Initialising;
      NotifyEvent(XInAppBillingEvent.InventoryStatusChanged);
    }

    public static void PurchasedInventoryFailed(string message)
    {
      XLog.Error(message);
      // A failed purchase query marks both lists Failed, while a failed product query below marks
      // only the available list.
      PurchasedItemsStatus = XInAppBillingStatus.Failed;
      AvailableItemsStatus = XInAppBillingStatus.Failed;
      NotifyEvent(XInAppBillingEvent.InventoryStatusChanged, message);
    }

    public static void AvailableInventoryFailed(string message)
    {
      if (!message.Contains("ServiceUnavailable"))
        // This can be BillingResponse.FeatureNotSupported - so not an error
        XLog.Warning(message);

      AvailableItemsStatus = XInAppBillingStatus.Failed;
      NotifyEvent(XInAppBillingEvent.InventoryStatusChanged, message);
    }

    public static void PurchasedInventorySucceeded(List<XInAppBillingPurchase> purchasedItems)
    {
      // The list passed in becomes PurchasedItems itself, so later changes made by the caller show
      // up here.
      PurchasedItems = purchasedItems;
      PurchasedItemsStatus = XInAppBillingStatus.Initialised;
      NotifyEvent(XInAppBillingEvent.InventoryStatusChanged);
    }

    public static void AvailableInventorySucceeded(List<XInAppBillingItem> availableItems)
    {
      AvailableItems = availableItems;
      AvailableItemsStatus = XInAppBillingStatus.Initialised;
      NotifyEvent(XInAppBillingEvent.InventoryStatusChanged);
    }

    /// <summary>
    /// Events are raised on the UI thread with a null sender. An exception from any handler is
    /// logged and skips the handlers after it in that call. The exception never reaches the billing
    /// callback that called NotifyEvent.
    /// </summary>
    private static void NotifyEvent(XInAppBillingEvent iabEvent, string errorMessage = null)
    {
      XObject.PostToUIThread(() =>
      {
        try
        {
          // The args are built inside the posted action, so each event gets its own instance.
          var eventArgs = new XInAppBillingEventArgs(iabEvent, errorMessage);
          BillingEvent?.Invoke(null, eventArgs);
        }
        catch (Exception ex)
        {
          XLog.Error(ex);
        }
      });
    }
  }
}
