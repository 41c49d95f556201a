// Stand-in for Google Play Billing's ProductDetails (Android.BillingClient.Api.ProductDetails).
// The stand-in has no price list: a product is listed with its id as its title; an in-app product
// has no offer, and a subscription has one base-plan offer at a stand-in price of $0.99, billed
// every period its id ends with ("_1y": P1Y; "_1m" or none: P1M). Nothing is paid for that.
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
            public string? BasePlanId { get; internal set; }
            public string? OfferId { get; internal set; }
            public IList<string>? OfferTags { get; internal set; }
            public string? OfferToken { get; internal set; }
            public PricingPhases? PricingPhases { get; internal set; }
        }

        public class PricingPhases : Java.Lang.Object
        {
            public IList<PricingPhase>? PricingPhaseList { get; internal set; }
        }

        public class PricingPhase : Java.Lang.Object
        {
            public int BillingCycleCount { get; internal set; }
            public string? BillingPeriod { get; internal set; }
            public string? FormattedPrice { get; internal set; }
            public long PriceAmountMicros { get; internal set; }
            public string? PriceCurrencyCode { get; internal set; }
            public int RecurrenceMode { get; internal set; }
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
            if (ProductType != Api.ProductType.Subs)
                return null;
            var period = System.Text.RegularExpressions.Regex.Match(ProductId, @"_(\d+[dwmy])$");
            var phase = new PricingPhase
            {
                BillingPeriod = "P" + (period.Success ? period.Groups[1].Value.ToUpperInvariant() : "1M"),
                FormattedPrice = "$0.99",
                PriceAmountMicros = 990000,
                PriceCurrencyCode = "USD",
                // INFINITE_RECURRING: billed each period until cancelled.
                RecurrenceMode = 1,
            };
            return new List<SubscriptionOfferDetails>
            {
                new SubscriptionOfferDetails
                {
                    BasePlanId = "base",
                    OfferTags = new List<string>(),
                    OfferToken = ProductId + ":base",
                    PricingPhases = new PricingPhases { PricingPhaseList = new List<PricingPhase> { phase } },
                },
            };
        }
    }
}
