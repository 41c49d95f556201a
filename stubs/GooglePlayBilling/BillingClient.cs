// Stand-in for Google Play Billing's BillingClient (Android.BillingClient.Api.BillingClient).
// It connects and lists the products asked for, and answers unpaid: it holds no purchases
// except those a test adds with AddTestPurchase. A billing flow is answered as cancelled.
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
    public class BillingClient : Java.Lang.Object
    {
        public static class SkuType
        {
            public const string Inapp = ProductType.Inapp;
            public const string Subs = ProductType.Subs;
        }

        public class Builder
        {
            private IPurchasesUpdatedListener? _listener;

            internal Builder(Context context)
            {
            }

            public Builder EnablePendingPurchases()
            {
                return this;
            }

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                _listener = listener;
                return this;
            }

            /// <summary>
            /// Checks nothing, unlike the real builder, which throws when no listener is set or
            /// EnablePendingPurchases was not called.
            /// </summary>
            public BillingClient Build()
            {
                return new BillingClient(_listener);
            }
        }

        private static readonly List<(string ProductType, Purchase Purchase)> _testPurchases = new();

        /// <summary>
        /// Only a test calls this: the stand-in then reports the purchase as held.
        /// </summary>
        public static void AddTestPurchase(Purchase purchase, string productType = ProductType.Inapp)
        {
            lock (_testPurchases)
                _testPurchases.Add((productType, purchase));
        }

        public static void ClearTestPurchases()
        {
            lock (_testPurchases)
                _testPurchases.Clear();
        }

        private readonly IPurchasesUpdatedListener? _purchasesUpdatedListener;

        private BillingClient(IPurchasesUpdatedListener? purchasesUpdatedListener)
        {
            _purchasesUpdatedListener = purchasesUpdatedListener;
        }

        public static Builder NewBuilder(Context context)
        {
            return new Builder(context);
        }

        public void StartConnection(IBillingClientStateListener listener)
        {
            // Answers Ok at once, inside this call; the real client binds to the Play service and
            // reports later through the listener, and that result can be an error.
            listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
        }

        public void EndConnection()
        {
        }

        public void QueryProductDetails(QueryProductDetailsParams queryParams, IProductDetailsResponseListener listener)
        {
            // Lists every product asked for, whether or not it exists; the real client lists only
            // the products set up for the app.
            var products = queryParams.ProductList.Select(x => new ProductDetails(x.ProductId, x.ProductType)).ToList();
            listener.OnProductDetailsResponse(new BillingResult(BillingResponseCode.Ok), products);
        }

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryParams)
        {
            return Task.FromResult(new QueryPurchasesResult(new BillingResult(BillingResponseCode.Ok), PurchasesOfType(queryParams.ProductType)));
        }

        public void QueryPurchaseHistory(string productType, IPurchaseHistoryResponseListener listener)
        {
            var records = PurchasesOfType(productType).Select(x => new PurchaseHistoryRecord(x.OriginalJson, x.Signature)).ToList();
            listener.OnPurchaseHistoryResponse(new BillingResult(BillingResponseCode.Ok), records);
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgeParams, IAcknowledgePurchaseResponseListener listener)
        {
            // Marks nothing: a test purchase keeps the acknowledged value in its JSON, whereas the
            // real client leaves a purchase acknowledged.
            listener.OnAcknowledgePurchaseResponse(new BillingResult(BillingResponseCode.Ok));
        }

        /// <summary>
        /// No payment can be made here: the flow starts and the user is reported as having cancelled.
        /// </summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams flowParams)
        {
            _purchasesUpdatedListener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCancelled), null);
            return new BillingResult(BillingResponseCode.Ok);
        }

        private static IList<Purchase> PurchasesOfType(string productType)
        {
            lock (_testPurchases)
                return _testPurchases.Where(x => x.ProductType == productType).Select(x => x.Purchase).ToList();
        }
    }

    public static class ProductType
    {
        public const string Inapp = "inapp";
        public const string Subs = "subs";
    }

    public enum BillingResponseCode
    {
        Ok = 0,
        UserCancelled = 1,
    }

    public class BillingResult : Java.Lang.Object
    {
        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage { get; }

        internal BillingResult(BillingResponseCode responseCode, string debugMessage = "")
        {
            ResponseCode = responseCode;
            DebugMessage = debugMessage;
        }
    }
}
