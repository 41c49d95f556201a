/*
 * Connects the XInAppBilling layer to the Google Play Billing client, installed as
 * XInAppBilling.NativeInAppBilling through Initialise. Every public request goes through
 * StartConnection, which builds the BillingClient on first use and runs its callback only after a
 * successful connection. RefreshInventoryAsync reloads current purchases into _purchases, logs
 * purchase history, and rebuilds _productDetails from product-detail responses, which are reported
 * through a shared delayed task. PurchaseAsync needs RefreshInventoryAsync to have filled
 * _productDetails first, and needs _purchases to hold the old purchase when replacing a
 * subscription. Purchase updates from Play feed back into RefreshPurchases, so the reported
 * purchase list is always a fresh query rather than the listener's payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Android.Content;
using XLib;
using XLib.Extras.InAppBilling;
using XLibAndroidInAppBilling2;
using Activity = Android.App.Activity;

namespace XLibAndroidInAppBilling3
{
    /// <summary>
    /// Holds one BillingClient and its connection flag per instance, so replacing the instance
    /// through Initialise also ends the old connection.
    /// </summary>
    public class GoogleInAppBilling2Updated:
        INativeInAppBilling
    {
        /// <summary>
        /// Must be an Activity, because LaunchBillingFlow in PurchaseAsync takes it as the window
        /// that shows the purchase UI.
        /// </summary>
        private Activity _context;
        /// <summary>
        /// Null until the first StartConnection, and set back to null by EndConnection so the next
        /// StartConnection builds a fresh client.
        /// </summary>
        private BillingClient? _billingClient;
        /// <summary>
        /// Set only in the setup-finished callback on an OK result, and cleared on service
        /// disconnect or EndConnection; decides whether StartConnection connects or runs its
        /// callback at once.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Stops overlapping RefreshPurchases runs, for example when a purchase update arrives
        /// while RefreshInventoryAsync is still querying.
        /// </summary>
        private bool _refreshingPurchases;
        /// <summary>
        /// Runs NotifyAvailableInventorySucceeded on behalf of each product-details response, so
        /// callers get one list built from the whole product map.
        /// </summary>
        private XDelayedTask _delayedNotifyAvailableInventorySucceeded;


        // ----------------------------------------------------------------------------
        // Usage: GoogleInAppBilling2Updated.Initialise(this);
        public static void Initialise(Activity context)
        {
            // First, clear the previous native implementation, if it was Google!
            (XInAppBilling.NativeInAppBilling as GoogleInAppBilling2Updated)?.EndConnection();

            // Second, assign the new native implementation
            XInAppBilling.NativeInAppBilling = new GoogleInAppBilling2Updated(context);
        }

        
        /// <summary>
        /// Latest Purchase per product id, taken from the first product of each record;
        /// PurchaseAsync reads it to find the token of a subscription being replaced.
        /// </summary>
        private readonly Dictionary<string, Purchase> _purchases = new Dictionary<string, Purchase>();
        /// <summary>
        /// Product catalogue keyed by ProductId, cleared at the start of each inventory refresh;
        /// purchases can only be launched for ids present here.
        /// </summary>
        private readonly Dictionary<string, ProductDetails> _productDetails = new Dictionary<string, ProductDetails>();
        /// <summary>
        /// Unix epoch in UTC, used to turn Play's millisecond purchase times into DateTime values.
        /// </summary>
        private readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


        // ----------------------------------------------------------------------------
        public GoogleInAppBilling2Updated(Activity context)
        {
            // The context is stored but no BillingClient is built here; that waits for the first
            // StartConnection.
            _context = context;
            // The delayed task is built once and started again by every successful product-details
            // response.
            _delayedNotifyAvailableInventorySucceeded = new XDelayedTask(NotifyAvailableInventorySucceeded, 200, true);
        }


        // ----------------------------------------------------------------------------
        public void RefreshInventoryAsync()
        {
            // Ensure SOMETHING in the founds list!
            if (!XLog.Assert(XInAppBilling.InAppProductIds.Count > 0 || XInAppBilling.SubsProductIds.Count > 0, "Product Ids need to be specified!", nameof(RefreshInventoryAsync)))
                return;

            // Everything below runs only after setup succeeds; if setup fails, IabSetupFailed is
            // reported and no inventory work happens.
            StartConnection(() =>
            {
                try
                {
                    // Reported before any query is sent, so listeners see the start of
                    // initialisation before any purchase or product results.
                    XInAppBilling.InventoryInitialising();

                    // Request Current (real-time) Purchases
                    RefreshPurchases();

                    // Request Historic Purchases
                    try
                    {
                        // History queries only build log text, and their errors are caught here so
                        // a failure does not stop the product-details requests below.
                        QueryPurchaseHistory(BillingClient.SkuType.Inapp);
                        QueryPurchaseHistory(BillingClient.SkuType.Subs);
                    }
                    catch (Exception ex)
                    {
                        XLog.Error(ex);
                    }

                    // Request Catalogue of Available Purchases
                    lock (_productDetails)
                        _productDetails.Clear();

                    // In-app and subscription ids are sent as two separate queries because each
                    // product entry carries its own product type; an empty list is skipped rather
                    // than sent.
                    if (XInAppBilling.InAppProductIds.Count > 0)
                    {
                        // Each configured id becomes one Product entry typed as in-app, so an id
                        // listed under both types is queried twice, once as each type.
                        var productList = XInAppBilling.InAppProductIds.Select(x => QueryProductDetailsParams.Product.NewBuilder().SetProductType(BillingClient.SkuType.Inapp).SetProductId(x).Build()).ToList();
                        var queryProductDetailsParams = QueryProductDetailsParams.NewBuilder().SetProductList(productList).Build();
                        // The response arrives later through the listener, and
                        // OnProductDetailsResponse merges it into _productDetails.
                        _billingClient.QueryProductDetails(queryProductDetailsParams, new ProductDetailsResponseListener((billingResult, products) => OnProductDetailsResponse(billingResult, products)));
                    }

                    if (XInAppBilling.SubsProductIds.Count > 0)
                    {
                        var productList = XInAppBilling.SubsProductIds.Select(x => QueryProductDetailsParams.Product.NewBuilder().SetProductType(BillingClient.SkuType.Subs).SetProductId(x).Build()).ToList();
                        var queryProductDetailsParams = QueryProductDetailsParams.NewBuilder().SetProductList(productList).Build();
                        _billingClient.QueryProductDetails(queryProductDetailsParams, new ProductDetailsResponseListener((billingResult, products) => OnProductDetailsResponse(billingResult, products)));
                    }
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            });
        }


        // ----------------------------------------------------------------------------
        public void PurchaseAsync(string productId, string? replaceOldProductId = null)
        {
            // A null or empty id is rejected before any connection is attempted.
            if (!XLog.Assert(!string.IsNullOrEmpty(productId), "Product Id not given.", nameof(PurchaseAsync)))
                return;

            // The purchase flow runs only once connected; otherwise it is silently dropped after
            // IabSetupFailed.
            StartConnection(() =>
            {
                try
                {
                    // Ensure product data is available!
                    ProductDetails productDetails;
                    lock (_productDetails)
                    {
                        // Unknown ids are logged and abandoned, which also covers the case where
                        // the details response has not arrived yet.
                        if (!_productDetails.TryGetValue(productId, out productDetails))
                        {
                            XLog.Error($"{nameof(RefreshInventoryAsync)}() not called, or available products do not contain '{productId}'!");
                            return;
                        }
                    }

                    // https://developer.android.com/reference/com/android/billingclient/api/BillingFlowParams
                    var flowParams = BillingFlowParams.NewBuilder();
            
                    // Stays null for a plain purchase; only a replacement fills it from
                    // _purchases.
                    Purchase oldPurchase = null;

                    // Replacement is allowed only when the old product has a record in state
                    // Purchased; pending or missing records abort the flow with a logged error.
                    if (replaceOldProductId != null)
                    {
                        lock (_purchases)
                            _purchases.TryGetValue(replaceOldProductId, out oldPurchase);

                        if (oldPurchase == null || oldPurchase.PurchaseState != PurchaseState.Purchased)
                        {
                            XLog.Error($"Can't replace '{replaceOldProductId}' (not purchased).");
                            return;
                        }

                        // Passes the old purchase token with time proration, so Play switches the
                        // subscription and credits unused time from the old one.
                        var updateParams = BillingFlowParams.SubscriptionUpdateParams.NewBuilder().SetOldPurchaseToken(oldPurchase.PurchaseToken).SetSubscriptionReplacementMode(BillingFlowParams.SubscriptionUpdateParams.ReplacementMode.WithTimeProration).Build();
                        flowParams.SetSubscriptionUpdateParams(updateParams);
                    }

                    var productDetailsParams = BillingFlowParams.ProductDetailsParams.NewBuilder();
                    productDetailsParams.SetProductDetails(productDetails);
                    // Subscriptions need an offer token, and the first offer returned by Play is
                    // used; one-time products are sent without one.
                    if (productDetails.ProductType == ProductType.Subs)
                        productDetailsParams.SetOfferToken(productDetails.GetSubscriptionOfferDetails()?.FirstOrDefault()?.OfferToken);

                    // Exactly one product is bought per flow.
                    flowParams.SetProductDetailsParamsList(new[]{ productDetailsParams.Build() });

                    // Note: _context needs to be of type Android.App.Activity (or subclass thereof), NOT Android.Content.Context!
                    var responseCode = _billingClient.LaunchBillingFlow(_context, flowParams.Build());

                    // Only the launch result is checked here; the purchase outcome comes back
                    // later through OnPurchasesUpdated.
                    XLog.Assert(responseCode.ResponseCode == BillingResponseCode.Ok, $"LaunchBillingFlow: {responseCode.ResponseCode} - {responseCode.DebugMessage}", nameof(PurchaseAsync));
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            });
        }


        // ----------------------------------------------------------------------------
        private void RefreshPurchases()
        {
            // A second call while a refresh is in flight returns without querying.
            if (_refreshingPurchases)
                return;

            // Set before connecting so calls made while the connection is pending are also
            // ignored.
            _refreshingPurchases = true;

            // The lambda is async, so StartConnection returns before the queries complete, and the
            // flag is cleared in finally once both finish.
            StartConnection(async () =>
            {
                try
                {
                    // Collects in-app and subscription purchases into one list so the success
                    // callback receives both types together.
                    var purchases = new List<XInAppBillingPurchase>();

                    await QueryPurchases(BillingClient.SkuType.Inapp, purchases);
                    await QueryPurchases(BillingClient.SkuType.Subs, purchases);

                    // Reached only if both queries finish without throwing; any exception reports
                    // PurchasedInventoryFailed instead, with no partial list.
                    XInAppBilling.PurchasedInventorySucceeded(purchases);
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                    XInAppBilling.PurchasedInventoryFailed(ex.Message);
                }
                finally
                {
                    // Always cleared, so a later RefreshPurchases can run again even after a
                    // failure.
                    _refreshingPurchases = false;
                }
            });
        }

        /// <summary>
        /// Appends each usable purchase of one product type to the caller's list, updates the
        /// _purchases cache, and acknowledges new completed purchases.
        /// </summary>
        private async Task QueryPurchases(string productType, List<XInAppBillingPurchase> purchases)
        {
            var queryParameters = QueryPurchasesParams.NewBuilder().SetProductType(productType).Build();;
            var result = await _billingClient.QueryPurchasesAsync(queryParameters);
            // A null result or an empty purchase list adds nothing and leaves _purchases
            // unchanged.
            if (result?.Purchases != null && result.Purchases.Count > 0)
            {
                // Store purchases
                foreach (var purchase in result.Purchases)
                {
                    // Records with an unspecified state are dropped completely: they are not
                    // reported, cached or acknowledged.
                    if (purchase.PurchaseState == PurchaseState.Unspecified)
                        continue;
                    
                    // A record without products is skipped, because both the cache key and the
                    // reported ProductId come from Products[0].
                    if (!XLog.Assert(purchase.Products != null && purchase.Products.Count > 0, "Invalid Purchase Record (missing Products)", nameof(QueryPurchases)))
                        continue;

                    // Multi-product records are still processed, but only their first product is
                    // used.
                    XLog.Assert(purchase.Products.Count == 1, "Multiple Products per purchase is not supported!", nameof(QueryPurchases));

                    // The item is added before verification, so an unverified purchase is still
                    // reported, just marked as such.
                    var purchase2 = NewPurchaseItem(purchase);
                    purchases.Add(purchase2);

                    // A later record for the same product id replaces the earlier one in the
                    // cache.
                    lock (_purchases)
                        _purchases[purchase.Products[0]] = purchase;

                    // IsVerified is only ever set to false here, never to true.
                    if (!VerifyPurchase(purchase))
                        purchase2.IsVerified = false;

                    // Acknowledge the purchase if it hasn't already been acknowledged.
                    if (purchase.PurchaseState == PurchaseState.Purchased && !purchase.IsAcknowledged)
                        AcknowledgePurchase(purchase);
                }
            }
        }

        /// <summary>
        /// Returns true only when the public key, the original JSON and the signature are all
        /// non-blank and InAppBillingSecurity accepts the signature; a blank input or an exception
        /// returns false.
        /// </summary>
        private bool VerifyPurchase(Purchase purchase)
        {
            // Note: In production you should always verify your purchases on the server using data from your
            // billing library to assemble the purchase object that you send to the server. This app assumes
            // that there is no server wo work with, so the verification is done locally.
            //
            // See this article for details:
            //
            //   https://developer.android.com/google/play/billing/billing_library_overview#signature

            var verified = false;
            try
            {
                var base64EncodedPublicKey = XInAppBilling.Base64EncodedPublicKey;
                // Any blank input skips the check, so verified stays false.
                if (!string.IsNullOrWhiteSpace(base64EncodedPublicKey)
                    && !string.IsNullOrWhiteSpace(purchase.OriginalJson)
                    && !string.IsNullOrWhiteSpace(purchase.Signature))
                {
                    verified = InAppBillingSecurity.VerifyPurchase(base64EncodedPublicKey, purchase.OriginalJson, purchase.Signature);
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }

            // Exceptions from the check are logged and read as not verified.
            return verified;
        }
        
        /// <summary>
        /// Sends the purchase token to Play so the purchase counts as acknowledged; QueryPurchases
        /// calls this only for Purchased, unacknowledged records.
        /// </summary>
        private void AcknowledgePurchase(Purchase purchase)
        {
            // purchase acknowledged
            // parameter that is inside of the function is the instance
            // of the class that will be notified after
            // the response from Google Play Billing Library.

            var acknowledgePurchaseParams =
                AcknowledgePurchaseParams.NewBuilder()
                    .SetPurchaseToken(purchase.PurchaseToken)
                    .Build();

            // Asynchronous; the result goes to OnAcknowledgePurchaseResponse, which ignores it, so
            // a failed acknowledgement is only retried on the next refresh that sees the purchase
            // still unacknowledged.
            _billingClient.AcknowledgePurchase(acknowledgePurchaseParams,
                new AcknowledgePurchaseResponseListener((response) => OnAcknowledgePurchaseResponse(response)));
        }

        /// <summary>
        /// Has no body, so acknowledgement results are not checked or reported.
        /// </summary>
        private void OnAcknowledgePurchaseResponse(BillingResult responseCode)
        {
            // Response from the acknowledge function.
        }
        
        /// <summary>
        /// Called once per product-details query, so up to two times per RefreshInventoryAsync
        /// (in-app, then subscriptions), in either order.
        /// </summary>
        private void OnProductDetailsResponse(BillingResult responseCode, IList<ProductDetails> productDetails)
        {
            // A failed response reports AvailableInventoryFailed straight away, even if the other
            // query succeeds.
            if (responseCode.ResponseCode != BillingResponseCode.Ok)
            {
                XInAppBilling.AvailableInventoryFailed($"Failed to get available products (Response: {responseCode.ResponseCode})");
                return;
            }

            // An OK response with a null list is asserted and ignored, and no notification is
            // scheduled.
            if (!XLog.AssertNotNull(productDetails, nameof(productDetails), nameof(OnProductDetailsResponse)))
                return;

            // Save the products
            foreach (var product in productDetails)
            {
                // Null entries are skipped; a later entry with the same ProductId overwrites the
                // earlier one.
                if (product == null)
                    continue;

                lock (_productDetails)
                    _productDetails[product.ProductId] = product;
            }

            // Schedules the notification through the shared delayed task instead of notifying
            // inline; the notification reads the whole map, so it covers products from both
            // queries that have arrived by then.
            _delayedNotifyAvailableInventorySucceeded.Start();
        }

        /// <summary>
        /// Builds the list from a snapshot of _productDetails taken under the lock, then raises the
        /// success callback outside the lock.
        /// </summary>
        private void NotifyAvailableInventorySucceeded()
        {
            var list = new List<XInAppBillingItem>();
            lock (_productDetails)
            {
                foreach (var value in _productDetails.Values)
                {
                    list.Add(NewBillingItem(value));
                }
            }

            XInAppBilling.AvailableInventorySucceeded(list);
        }
        
        /// <summary>
        /// Maps Play product details onto XInAppBillingItem, copying every subscription offer and
        /// its pricing phases and choosing one display price and period.
        /// </summary>
        private XInAppBillingItem NewBillingItem(ProductDetails product)
        {
            var oneTimePurchaseOfferDetails = product.GetOneTimePurchaseOfferDetails();
            var subscriptionOfferDetails = product.GetSubscriptionOfferDetails();
            // Null for one-time products, which have no subscription offers, so
            // SubscriptionOfferDetails stays null for them.
            var productOfferDetails = subscriptionOfferDetails?.Select(x => new SubscriptionOfferDetail()
            {
                BasePlanId = x.BasePlanId,
                OfferId = x.OfferId,
                OfferTags = x.OfferTags?.ToList(),
                OfferToken = x.OfferToken,
                PricingPhases = x.PricingPhases?.PricingPhaseList?.Select(pricingPhase => new PricingPhase()
                {
                    BillingCycleCount = pricingPhase.BillingCycleCount,
                    BillingPeriod = pricingPhase.BillingPeriod,
                    FormattedPrice = pricingPhase.FormattedPrice,
                    PriceAmountMicros = pricingPhase.PriceAmountMicros,
                    PriceCurrencyCode = pricingPhase.PriceCurrencyCode,
                    RecurrenceMode = pricingPhase.RecurrenceMode,
                }).ToList(),
            }).ToList();
            // The first pricing phase of the first offer supplies the subscription price and
            // BillingPeriod, for example a phase with BillingPeriod "P1M" and FormattedPrice
            // "$4.99".
            var pricingPhase = productOfferDetails?.FirstOrDefault()?.PricingPhases?.FirstOrDefault();
            
            var title = product.Title;
            // Removes a parenthesised suffix from the title: "Gold Coins (My App)" has '(' at
            // index 11, so Substring(0, 10) gives "Gold Coins".
            var parens = title.IndexOf('(');
            // An index of 0 (a title that starts with '(') or -1 (no parenthesis) leaves the title
            // unchanged.
            if (parens > 0)
                title = title.Substring(0, parens - 1).TrimEnd();

            // Price prefers the one-time offer's price and falls back to the first subscription
            // phase, so one-time products report no SubscriptionPeriod.
            var updatedProduct = new XInAppBillingItem
            {
                ProductId = product.ProductId,
                Title = title,
                Description = product.Description,
                Price = oneTimePurchaseOfferDetails?.FormattedPrice ?? pricingPhase?.FormattedPrice,
                SubscriptionPeriod = pricingPhase?.BillingPeriod,
                SubscriptionOfferDetails = productOfferDetails,
            };

            return updatedProduct;
        }

        /// <summary>
        /// Reports only the first product of the purchase; PurchaseData is always null.
        /// </summary>
        private XInAppBillingPurchase NewPurchaseItem(Purchase purchase)
        {
            // PurchaseTime is milliseconds since the Unix epoch, so 86,400,000 becomes 1970-01-02
            // 00:00 UTC.
            return new XInAppBillingPurchase
            {
                ProductId = purchase.Products[0],
                OrderId = purchase.OrderId,
                PurchaseTimeUtc = Epoch + TimeSpan.FromMilliseconds(purchase.PurchaseTime),
                PurchaseData = null,
                IsPending = purchase.PurchaseState == PurchaseState.Pending,
                IsAutoRenewing = purchase.IsAutoRenewing,
            };
        }

        /// <summary>
        /// Both the result code and the purchase list are ignored; every update, including
        /// cancelled or failed ones, triggers a full RefreshPurchases.
        /// </summary>
        private void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases)
        {
            RefreshPurchases();
        }


        /// <summary>
        /// Runs onConnected at once when already connected; otherwise it starts the connection and
        /// runs onConnected only from an OK setup result.
        /// </summary>
        private void StartConnection(Action? onConnected = null)
        {
            try
            {
                // The client is built once and reused across reconnects, and
                // PurchasesUpdatedListener routes every purchase update to OnPurchasesUpdated.
                if (_billingClient == null)
                    // Note: _context needs to be of type Android.App.Activity (or subclass thereof), NOT Android.Content.Context!
                    _billingClient = BillingClient.NewBuilder(_context).EnablePendingPurchases().SetListener(new PurchasesUpdatedListener((billingResult, purchases) => OnPurchasesUpdated(billingResult, purchases))).Build();

                // Every call made while not connected starts its own connection attempt with its
                // own callback, and each callback runs only when its own attempt succeeds.
                if (!_connected)
                {
                    XInAppBilling.IabSetupStarting();

                    // Pending purchases were enabled on the builder, which is why QueryPurchases
                    // can see Pending records and NewPurchaseItem sets IsPending.
                    _billingClient.StartConnection(new BillingClientStateListener(
                        OnBillingSetupFinished: billingResult =>
                    {
                        // A failed setup reports IabSetupFailed and drops onConnected, leaving
                        // _connected false so the next call tries again.
                        if (billingResult.ResponseCode != BillingResponseCode.Ok)
                        {
                            XInAppBilling.IabSetupFailed("In-app purchases not available.");
                            return;
                        }

                        // The flag is set before the callback runs, so nested StartConnection
                        // calls inside it, such as from RefreshPurchases, run their callbacks
                        // immediately.
                        _connected = true;
                        XInAppBilling.IabSetupSucceeded();
                        onConnected?.Invoke();
                    },
                    OnBillingServiceDisconnected: () =>
                    {
                        // After a disconnect the client object is kept, and the next
                        // StartConnection reconnects it.
                        _connected = false;
                        XInAppBilling.IabShutdown();
                    }));
                }
                else
                {
                    // Runs on the caller's thread when already connected, but on the listener's
                    // thread after a new connection.
                    onConnected?.Invoke();
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }
        
        /// <summary>
        /// Ends, disposes and clears the client so a later StartConnection starts from scratch;
        /// called by Initialise on the instance being replaced.
        /// </summary>
        private void EndConnection()
        {
            // Does nothing when not connected, so a client whose setup failed is kept as it is.
            if (!_connected)
                return;

            try
            {
                // Every step is inside the try, so an exception while ending the connection is
                // logged and the fields after it keep their old values.
                _billingClient?.EndConnection();
                _billingClient?.Dispose();
                _billingClient = null;
                _connected = false;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }


        /// <summary>
        /// Requests purchase history for one product type and formats each record into a text
        /// report inside the response listener.
        /// </summary>
        private void QueryPurchaseHistory(string productType)
        {
            _billingClient.QueryPurchaseHistory(productType, new PurchaseHistoryResponseListener((billingResult, purchases) =>
            {
                // The report starts with the product type, for example "'subs' Purchase History:".
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine($"'{productType}' Purchase History:");

                // A null or empty history stops after one explanatory line, with no summary
                // section.
                if (purchases == null)
                {
                    stringBuilder.AppendLine("  (null purchase history)");
                    return;
                }
                if (purchases.Count == 0)
                {
                    stringBuilder.AppendLine("  (no purchase history records)");
                    return;
                }

                // First lists the details of each record, then a second loop below adds a one-line
                // time-and-products summary per record.
                foreach (var purchase in purchases)
                {
                    stringBuilder.AppendLine($"  {ProductsToString(purchase)} Purchase History Record:");
                    stringBuilder.AppendLine($"    DeveloperPayload={purchase.DeveloperPayload}");
                    stringBuilder.AppendLine($"    OriginalJson={purchase.OriginalJson}");
                    stringBuilder.AppendLine($"    PurchaseTime={Epoch + TimeSpan.FromMilliseconds(purchase.PurchaseTime)}");
                    stringBuilder.AppendLine($"    PurchaseToken={purchase.PurchaseToken}");
                    stringBuilder.AppendLine($"    Signature={purchase.Signature}");
                    stringBuilder.AppendLine($"    Products={ProductsToString(purchase)}");
                }

                // Dashed lines separate the detail section from the summary section.
                stringBuilder.AppendLine("----------------------------------------");
                stringBuilder.AppendLine($"'{productType}' Purchase History summary:");
                foreach (var purchase in purchases)
                {
                    stringBuilder.AppendLine($"  {Epoch + TimeSpan.FromMilliseconds(purchase.PurchaseTime)}, {ProductsToString(purchase)}");
                }
                stringBuilder.AppendLine("----------------------------------------");
            }));
        }


        /// <summary>
        /// Formats a record's product ids as a bracketed, comma-joined list, such as
        /// "[gold,silver]".
        /// </summary>
        public static string ProductsToString(PurchaseHistoryRecord purchase)
        {
            // A null record, a null product list or an empty product list all give "[]".
            if (purchase == null || purchase.Products == null || purchase.Products.Count == 0)
                return "[]";

            // Ids are joined with a bare comma and no spaces.
            return "[" + String.Join(',', purchase.Products) + "]";
        }
    }
}
