/*
 * Adapts a C# delegate to the Java IAcknowledgePurchaseResponseListener interface, so the billing
 * library's acknowledgement result reaches managed code; deriving from Java.Lang.Object lets an
 * instance cross the Java bridge.
 */
using System;
using System.Runtime.CompilerServices;
using Android.App;
using Android.BillingClient.Api;

namespace XLibAndroidInAppBilling2
{
    class AcknowledgePurchaseResponseListener : Java.Lang.Object, IAcknowledgePurchaseResponseListener
    {
        private Action<BillingResult> _onAcknowledgePurchaseResponse;

        public AcknowledgePurchaseResponseListener(Action<BillingResult> OnAcknowledgePurchaseResponse)
        {
            _onAcknowledgePurchaseResponse = OnAcknowledgePurchaseResponse;
        }
        public void OnAcknowledgePurchaseResponse(BillingResult p0)
        {
            // A null delegate turns the callback into a no-op.
            if (_onAcknowledgePurchaseResponse != null)
                _onAcknowledgePurchaseResponse(p0);
        }
    }
}
