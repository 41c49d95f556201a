// Stand-in for Google Play Billing's request parameters and results (Android.BillingClient.Api:
// QueryProductDetailsParams, QueryPurchasesParams, QueryPurchasesResult,
// AcknowledgePurchaseParams, BillingFlowParams), each made with its builder as in the real API.
namespace Android.BillingClient.Api
{
    public class QueryProductDetailsParams : Java.Lang.Object
    {
        public class Product : Java.Lang.Object
        {
            public class Builder
            {
                private string _productId = "";
                private string _productType = "";

                public Builder SetProductId(string productId)
                {
                    _productId = productId;
                    return this;
                }

                public Builder SetProductType(string productType)
                {
                    _productType = productType;
                    return this;
                }

                public Product Build()
                {
                    // Builds with an empty id or type when either was not set; the real builder
                    // throws for each.
                    return new Product(_productId, _productType);
                }
            }

            internal Product(string productId, string productType)
            {
                ProductId = productId;
                ProductType = productType;
            }

            internal string ProductId { get; }
            internal string ProductType { get; }

            public static Builder NewBuilder()
            {
                return new Builder();
            }
        }

        public class Builder
        {
            private IList<Product> _productList = new List<Product>();

            public Builder SetProductList(IList<Product> productList)
            {
                _productList = productList;
                return this;
            }

            public QueryProductDetailsParams Build()
            {
                // Accepts an empty list or one that mixes product types; the real builder throws
                // on both.
                return new QueryProductDetailsParams(_productList);
            }
        }

        private QueryProductDetailsParams(IList<Product> productList)
        {
            ProductList = productList;
        }

        internal IList<Product> ProductList { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }
    }

    public class QueryPurchasesParams : Java.Lang.Object
    {
        public class Builder
        {
            private string _productType = "";

            public Builder SetProductType(string productType)
            {
                _productType = productType;
                return this;
            }

            public QueryPurchasesParams Build()
            {
                // An unset product type stays empty here; the real builder throws instead.
                return new QueryPurchasesParams(_productType);
            }
        }

        private QueryPurchasesParams(string productType)
        {
            ProductType = productType;
        }

        internal string ProductType { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }
    }

    public class QueryPurchasesResult
    {
        public QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
        {
            Result = result;
            Purchases = purchases;
        }

        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    // The stand-in reads nothing from these two: acknowledging and the billing flow need no values here.
    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        public class Builder
        {
            public Builder SetPurchaseToken(string? purchaseToken)
            {
                return this;
            }

            public AcknowledgePurchaseParams Build()
            {
                // Built even when no purchase token was set; the real builder throws without one.
                return new AcknowledgePurchaseParams();
            }
        }

        public static Builder NewBuilder()
        {
            return new Builder();
        }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        public class SubscriptionUpdateParams : Java.Lang.Object
        {
            public static class ReplacementMode
            {
                public const int WithTimeProration = 1;
            }

            public class Builder
            {
                public Builder SetOldPurchaseToken(string? oldPurchaseToken)
                {
                    return this;
                }

                public Builder SetSubscriptionReplacementMode(int replacementMode)
                {
                    return this;
                }

                public SubscriptionUpdateParams Build()
                {
                    return new SubscriptionUpdateParams();
                }
            }

            public static Builder NewBuilder()
            {
                return new Builder();
            }
        }

        public class ProductDetailsParams : Java.Lang.Object
        {
            public class Builder
            {
                public Builder SetProductDetails(ProductDetails productDetails)
                {
                    return this;
                }

                public Builder SetOfferToken(string? offerToken)
                {
                    return this;
                }

                public ProductDetailsParams Build()
                {
                    return new ProductDetailsParams();
                }
            }

            public static Builder NewBuilder()
            {
                return new Builder();
            }
        }

        public class Builder
        {
            public Builder SetSubscriptionUpdateParams(SubscriptionUpdateParams subscriptionUpdateParams)
            {
                return this;
            }

            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> productDetailsParamsList)
            {
                return this;
            }

            public BillingFlowParams Build()
            {
                return new BillingFlowParams();
            }
        }

        public static Builder NewBuilder()
        {
            return new Builder();
        }
    }
}
