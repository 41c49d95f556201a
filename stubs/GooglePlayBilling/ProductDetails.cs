// Stand-in for Google Play Billing's ProductDetails (Android.BillingClient.Api.ProductDetails).
// The stand-in has no price list: a product is listed with its id as its title, and no offers.
namespace Android.BillingClient.Api
{
    public class ProductDetails : Java.Lang.Object
    {
        public class OneTimePurchaseOfferDetails : Java.Lang.Object
        {
            public string? FormattedPrice { get; }
        }

        public class SubscriptionOfferDetails : Java.Lang.Object
        {
            public string? BasePlanId { get; }
            public string? OfferId { get; }
            public IList<string>? OfferTags { get; }
            public string? OfferToken { get; }
            public PricingPhases? PricingPhases { get; }
        }

        public class PricingPhases : Java.Lang.Object
        {
            public IList<PricingPhase>? PricingPhaseList { get; }
        }

        public class PricingPhase : Java.Lang.Object
        {
            public int BillingCycleCount { get; }
            public string? BillingPeriod { get; }
            public string? FormattedPrice { get; }
            public long PriceAmountMicros { get; }
            public string? PriceCurrencyCode { get; }
            public int RecurrenceMode { get; }
        }

        internal ProductDetails(string productId, string productType)
        {
            ProductId = productId;
            ProductType = productType;
            Title = productId;
            Description = "";
        }

        public string ProductId { get; }
        public string ProductType { get; }
        public string Title { get; }
        public string Description { get; }

        public OneTimePurchaseOfferDetails? GetOneTimePurchaseOfferDetails()
        {
            return null;
        }

        public IList<SubscriptionOfferDetails>? GetSubscriptionOfferDetails()
        {
            return null;
        }
    }
}
