/*
 * Wraps two C# delegates as a Java IBillingClientStateListener, passing the setup-finished result
 * and the disconnect notice to whichever delegate was supplied. Either delegate may be null, and
 * the matching callback then does nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Android.App;
using Android.BillingClient.Api;

namespace XLibAndroidInAppBilling2
{
    class BillingClientStateListener : Java.Lang.Object, IBillingClientStateListener
    {
        private Action<BillingResult> _onBillingSetupFinished;
        private Action _onBillingServiceDisconnected;

        public BillingClientStateListener(Action<BillingResult> OnBillingSetupFinished, Action OnBillingServiceDisconnected)
        {
            _onBillingSetupFinished = OnBillingSetupFinished;
            _onBillingServiceDisconnected = OnBillingServiceDisconnected;
        }

        public void OnBillingSetupFinished(BillingResult p0)
        {
            if (_onBillingSetupFinished != null)
                _onBillingSetupFinished(p0);
        }

        /// <summary>
        /// No BillingResult comes with this call, so the handler learns only that the service
        /// connection was lost.
        /// </summary>
        public void OnBillingServiceDisconnected()
        {
            if (_onBillingServiceDisconnected != null)
                _onBillingServiceDisconnected();
        }
    }
}
