/*
 * Bridges the billing library's product-details callback to a C# delegate that takes the
 * BillingResult and the returned ProductDetails list, both passed on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.BillingClient.Api;

namespace XLibAndroidInAppBilling2
{
    class ProductDetailsResponseListener : Java.Lang.Object, IProductDetailsResponseListener
    {
        private Action<BillingResult, IList<ProductDetails>> _onProductDetailsResponse;

        public ProductDetailsResponseListener(Action<BillingResult, IList<ProductDetails>> OnProductDetailsResponse)
        {
            _onProductDetailsResponse = OnProductDetailsResponse;
        }
        public void OnProductDetailsResponse(BillingResult p0, IList<ProductDetails> p1)
        {
            // If no delegate was given, the response is dropped with no error raised.
            if (_onProductDetailsResponse != null)
                _onProductDetailsResponse(p0, p1);
        }
    }
}
