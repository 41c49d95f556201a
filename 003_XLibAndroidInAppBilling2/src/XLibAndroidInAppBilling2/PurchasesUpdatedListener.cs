/*
 * Forwards the billing library's purchase-update notifications, a BillingResult plus the Purchase
 * list, to the one C# delegate given at construction; deriving from Java.Lang.Object lets it serve
 * as a Java listener.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.BillingClient.Api;

namespace XLibAndroidInAppBilling2
{
    class PurchasesUpdatedListener : Java.Lang.Object, IPurchasesUpdatedListener
    {
        private Action<BillingResult, IList<Purchase>> _onPurchasesUpdated;

        public PurchasesUpdatedListener(Action<BillingResult, IList<Purchase>> OnPurchasesUpdated)
        {
            _onPurchasesUpdated = OnPurchasesUpdated;
        }

        public void OnPurchasesUpdated(BillingResult p0, IList<Purchase> p1)
        {
            if (_onPurchasesUpdated != null)
                _onPurchasesUpdated(p0, p1);
        }
    }
}
