// Stand-in for Google Play Billing's listener interfaces (Android.BillingClient.Api.I*Listener).
namespace Android.BillingClient.Api
{
    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult p0);
        void OnBillingServiceDisconnected();
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult p0, IList<Purchase>? p1);
    }

    public interface IProductDetailsResponseListener
    {
        void OnProductDetailsResponse(BillingResult p0, IList<ProductDetails> p1);
    }

    public interface IPurchaseHistoryResponseListener
    {
        void OnPurchaseHistoryResponse(BillingResult p0, IList<PurchaseHistoryRecord> p1);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult p0);
    }
}
