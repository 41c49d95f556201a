/*
 * Turns a C# delegate into a Java IPurchaseHistoryResponseListener, so a purchase-history query
 * can report its BillingResult and its PurchaseHistoryRecord list to managed code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.BillingClient.Api;

namespace XLibAndroidInAppBilling2
{
    class PurchaseHistoryResponseListener : Java.Lang.Object, IPurchaseHistoryResponseListener
    {
        private Action<BillingResult, IList<PurchaseHistoryRecord>> _onPurchaseHistoryResponse;

        public PurchaseHistoryResponseListener(Action<BillingResult, IList<PurchaseHistoryRecord>> OnPurchaseHistoryResponse)
        {
            _onPurchaseHistoryResponse = OnPurchaseHistoryResponse;
        }

        public void OnPurchaseHistoryResponse(BillingResult p0, IList<PurchaseHistoryRecord> p1)
        {
            // The list is passed on as received, without checks, and a null delegate drops the
            // response.
            if (_onPurchaseHistoryResponse != null)
                _onPurchaseHistoryResponse(p0, p1);
        }
    }
}
