using Stopwatch = System.Diagnostics.Stopwatch;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.BillingClient.Api;
using XLib.Extras.InAppBilling;
using XLibAndroid;
using Xunit;

namespace BlindsAreUp.Tests
{
    public class InAppBillingTests
    {
        private static readonly string[] InAppProductIds = { "upgrade1" };
        private static readonly string[] SubsProductIds = { "subs_noads_1y" };

        // As the app starts billing: RalleDexApp sets the key and product ids and refreshes,
        // MainActivity hands its activity to InAppBillingAndroid.
        private static void StartBilling(string key)
        {
            XInAppBilling.Init(key, InAppProductIds, SubsProductIds);
            InAppBillingAndroid.Initialise(new Activity());
            XInAppBilling.RefreshInventoryAsync();

            var stopwatch = Stopwatch.StartNew();
            while (!(XInAppBilling.IabStatus == XInAppBillingStatus.Initialised
                     && XInAppBilling.PurchasedItemsStatus == XInAppBillingStatus.Initialised
                     && XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialised)
                   && stopwatch.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
        }

        [Fact]
        public void Billing_BecomesReady_WithNoPurchase()
        {
            BillingClient.ClearTestPurchases();

            StartBilling("placeholder");

            Assert.Equal(XInAppBillingStatus.Initialised, XInAppBilling.IabStatus);
            Assert.Equal(XInAppBillingStatus.Initialised, XInAppBilling.AvailableItemsStatus);
            Assert.NotNull(XInAppBilling.GetAvailableItem("upgrade1"));
            Assert.Empty(XInAppBilling.PurchasedItems);
            Assert.False(XInAppBilling.IsPurchased("upgrade1"));
        }

        [Fact]
        public void Billing_ReportsSignedPurchaseAddedToStandIn_AsOwned()
        {
            // The test's own key pair signs its own purchase, as Play would sign one for the app.
            using var rsa = RSA.Create(2048);
            var key = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
            var json = "{\"orderId\":\"GPA.0000-0000-0000-00001\",\"productId\":\"upgrade1\",\"purchaseTime\":1765600000000,\"purchaseState\":0,\"purchaseToken\":\"token1\",\"acknowledged\":true}";
            var signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            BillingClient.ClearTestPurchases();
            BillingClient.AddTestPurchase(new Purchase(json, signature), ProductType.Inapp);

            try
            {
                StartBilling(key);

                Assert.True(XInAppBilling.IsPurchased("upgrade1"));
                Assert.Equal("GPA.0000-0000-0000-00001", XInAppBilling.GetPurchasedItem("upgrade1").OrderId);
                Assert.False(XInAppBilling.IsPurchased("subs_noads_1y"));
            }
            finally
            {
                BillingClient.ClearTestPurchases();
            }
        }
    }
}
