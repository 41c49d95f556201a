/*
 * Checks that in-app billing becomes ready and reports what is owned. Each test sets
 * BillingClient's test purchases first, then StartBilling brings billing up on its own UI thread
 * and waits for it to settle. The test then reads XInAppBilling's static state and quits the
 * looper in finally, so the UI thread's loop ends. Both tests share that static billing state and
 * the test purchase list.
 */
using System.Security.Cryptography;
using System.Text;
using Android.BillingClient.Api;
using Android.OS;
using XLib.Extras.InAppBilling;
using XLibAndroid;
using Xunit;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace BlindsAreUp.Tests
{
    // Billing reports through XLib's UI thread, which these tests start for themselves: they run
    // alone, so no other test's platform set-up takes that thread's place meanwhile.
    [CollectionDefinition(nameof(InAppBillingTests), DisableParallelization = true)]
    public class InAppBillingTestsCollection
    {
    }

    [Collection(nameof(InAppBillingTests))]
    public class InAppBillingTests
    {
        /// <summary>
        /// These ids are handed to Init; the first test expects "upgrade1" among the available
        /// items.
        /// </summary>
        private static readonly string[] InAppProductIds = { "upgrade1" };
        private static readonly string[] SubsProductIds = { "subs_noads_1y" };

        // As the app starts billing: a UI thread with the main looper, the activity that starts
        // XLib's platform on it and hands itself to InAppBillingAndroid, then RalleDexApp's Init
        // and refresh. The looper runs until the test quits it.
        private static Looper StartBilling(string key)
        {
            Looper? looper = null;
            Exception? error = null;
            // Set once set-up ends, whether it worked or threw, so the caller never waits on a
            // loop that will not start.
            var started = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    Looper.PrepareMainLooper();
                    looper = Looper.MyLooper();
                    global::Android.App.Application.DataDirectory = Path.Combine(Path.GetTempPath(), "InAppBillingTests-" + Guid.NewGuid().ToString("N"));
                    var activity = new BaseActivity();
                    activity.PerformCreate(null);
                    InAppBillingAndroid.Initialise(activity);
                    XInAppBilling.Init(key, InAppProductIds, SubsProductIds);
                    XInAppBilling.RefreshInventoryAsync();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                started.Set();
                // Only a set-up that worked goes on to loop; after a failure the thread ends and
                // the caller throws.
                if (error == null)
                    Looper.Loop();
            });
            // A background thread does not keep the test process alive if a looper is never quit.
            thread.IsBackground = true;
            thread.Start();
            started.Wait();
            if (error != null)
                throw new Exception("Billing did not start", error);

            // Polls every 20 ms for at most 5 s until all three statuses are Initialised; on
            // timeout it returns anyway and the test's assertions report the state.
            var stopwatch = Stopwatch.StartNew();
            while (!(XInAppBilling.IabStatus == XInAppBillingStatus.Initialised
                     && XInAppBilling.PurchasedItemsStatus == XInAppBillingStatus.Initialised
                     && XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialised)
                   && stopwatch.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            // Assigned on the UI thread before started was set, so it is non-null here.
            return looper!;
        }

        [Fact]
        public void Billing_BecomesReady_WithNoPurchase()
        {
            // Clears purchases an earlier test added, so no item should show as owned.
            BillingClient.ClearTestPurchases();

            var looper = StartBilling("placeholder");
            try
            {
                Assert.Equal(XInAppBillingStatus.Initialised, XInAppBilling.IabStatus);
                Assert.Equal(XInAppBillingStatus.Initialised, XInAppBilling.AvailableItemsStatus);
                Assert.NotNull(XInAppBilling.GetAvailableItem("upgrade1"));
                Assert.Empty(XInAppBilling.PurchasedItems);
                Assert.False(XInAppBilling.IsPurchased("upgrade1"));
            }
            finally
            {
                looper.Quit();
            }
        }

        [Fact]
        public void Billing_ReportsSignedPurchaseAddedToStandIn_AsOwned()
        {
            // The test's own key pair signs its own purchase, as Play would sign one for the app.
            using var rsa = RSA.Create(2048);
            // The public half, as Base64 SubjectPublicKeyInfo, is the key handed to Init.
            var key = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
            var json = "{\"orderId\":\"GPA.0000-0000-0000-00001\",\"productId\":\"upgrade1\",\"purchaseTime\":1765600000000,\"purchaseState\":0,\"purchaseToken\":\"token1\",\"acknowledged\":true}";
            // Signs the exact UTF-8 bytes of json with SHA-1 and PKCS#1 v1.5, so the Purchase
            // below must carry this same string.
            var signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            BillingClient.ClearTestPurchases();
            BillingClient.AddTestPurchase(new Purchase(json, signature), ProductType.Inapp);

            var looper = StartBilling(key);
            try
            {
                Assert.True(XInAppBilling.IsPurchased("upgrade1"));
                Assert.Equal("GPA.0000-0000-0000-00001", XInAppBilling.GetPurchasedItem("upgrade1").OrderId);
                // Only the added in-app product is owned; the subscription id stays unowned.
                Assert.False(XInAppBilling.IsPurchased("subs_noads_1y"));
            }
            finally
            {
                looper.Quit();
                // Clears the added purchase so it does not reach later tests.
                BillingClient.ClearTestPurchases();
            }
        }
    }
}
