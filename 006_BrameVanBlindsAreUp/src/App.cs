/*
 * Holds app-wide purchase, subscription and ad state as observables that other code subscribes to,
 * and keeps them in step with in-app billing and a cache in app settings. InitEventHandlers must
 * run first, because the observables stay null until then and every UserHasFeature getter reads
 * SubscriptionLevel.Value. InitPurchaseState then restores cached values so the app has a state
 * before billing reports. Billing events and changes to CanShowAds both go through
 * RefreshPurchaseState into RefreshPurchaseStateNow, which derives ShowAds, CanRemoveAds,
 * AdsConsent and SubscriptionLevel from billing and writes changed values back to settings.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views;
using XLib;
using XLib.Drawing;
using XLib.Extras.Ads;
using XLib.Extras.InAppBilling;
using XLib.Threading;
using XLib.Views;

namespace BrameVan.BlindsAreUp
{
    public static partial class App
    {
        public static string BetaVersionText = "";

        public static bool AdsOnly = false;

        public static string AdUnitId;
        public static string PRODUCTID_UPGRADE1 = "upgrade1";
        /// <summary>
        /// One-time product ids, while SubsProductIds holds the subscription ids;
        /// PurchasedRemoveAds, PurchasedUnlockPro and RefreshPurchaseStateNow check these same ids
        /// as literals, so a renamed id must change in both places.
        /// </summary>
        public static readonly string[] InAppProductIds = new string[] { PRODUCTID_UPGRADE1 };
        public static readonly string[] SubsProductIds = new string[] { "subs_noads_1y", "subs_pro1_1m", "subs_pro2_1m", "subs_pro3_1m" };

        /// <summary>
        /// Null until InitEventHandlers runs; the getters below dereference it without a check.
        /// </summary>
        public static XObservable<AppSubscriptionLevel> SubscriptionLevel = null;

        public static readonly bool EnablePlayersFeature                    = false;

        public static readonly bool EnableProFeatures                       = false;
        /// <summary>
        /// These compare the enum's underlying values, so any level numerically at or above Pro1
        /// passes, not just Pro1 itself.
        /// </summary>
        public static bool UserHasFeatureEarlyWarningAlarm                  => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1;
        public static bool UserHasFeatureImportBackgroundImages             => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1;
        public static bool UserHasFeatureImportExport                       => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1;
        public static bool UserHasFeatureAutoPrizeCount                     => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1;
        public static bool UserHasFeatureEarlyBirds                         => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1;
        public static bool UserHasFeatureNotifications                      => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1;
        public static readonly bool EnableWebServerFeature                  = false;
        public static bool UserHasFeatureServerRemoteControl                => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2;
        public static bool UserHasFeatureServerRemoteDisplay                => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2;
        public static bool UserHasFeatureImmersiveFullScreen                => SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2;

        public static readonly bool EnableCastFeature                       = App.EnableProFeatures;
        /// <summary>
        /// EnableCastFeature copies EnableProFeatures, which is false, so this stays false whatever
        /// the subscription.
        /// </summary>
        public static bool UserHasFeatureCastBlindsDisplay                  => EnableCastFeature && SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2;

        public static readonly bool EnablePokerStrategyTools                = false;

        /// <summary>
        /// Null until InitEventHandlers runs; RefreshPurchaseStateNow reads and writes all three.
        /// </summary>
        public static XObservable<bool> CanShowAds = null;
        public static XObservable<bool> ShowAds = null;
        public static XObservable<bool> CanRemoveAds = null;

        /// <summary>
        /// Persisted under "Cached4" and "Cached5"; the date stays MinValue until SaveAdsConsent
        /// stamps it or a saved date is restored.
        /// </summary>
        public static AdsConsent AdsConsent = AdsConsent.Unknown;
        public static DateTime AdsConsentDate = DateTime.MinValue;
        public static readonly string CatBlinds = "Blinds";
        
        /// <summary>
        /// Runs on first use of App, so billing events are hooked before InitEventHandlers or
        /// InitPurchaseState.
        /// </summary>
        static App()
        {
            XInAppBilling.BillingEvent += XInAppBilling_BillingEvent;
        }

        /// <summary>
        /// Starts with ads shown, ad removal not offered and level None, until a cache restore or
        /// refresh changes them. Calling it again would replace the observables and strand handlers
        /// attached to the old ones, such as those in RunTourneyViewModel.
        /// </summary>
        public static void InitEventHandlers()
        {
            CanShowAds = new XObservable<bool>(true);
            ShowAds = new XObservable<bool>(true);
            CanRemoveAds = new XObservable<bool>(false);

            SubscriptionLevel = new XObservable<AppSubscriptionLevel>(AppSubscriptionLevel.None);
            SubscriptionLevel.NotifyOnUIThread = true;

            CanShowAds.Changed += CanShowAds_Changed;
        }

        /// <summary>
        /// Loads the embedded icon on first access and returns the same bitmap afterwards;
        /// NoAdsIcon below works the same way.
        /// </summary>
        public static XBitmap AppIcon
        {
            get
            {
                if (_iconApp == null)
                {
                    _iconApp = XBitmap.FromResource(typeof(App).GetTypeInfo().Assembly, "Images.BlindsAreUpIcon-512.png");
                }
                return _iconApp;
            }
        }

        public static XBitmap NoAdsIcon
        {
            get
            {
                if (_iconNoAds == null)
                {
                    _iconNoAds = XBitmap.FromResource(typeof(App).GetTypeInfo().Assembly, "Images.NoAds.png");
                }
                return _iconNoAds;
            }
        }

        /// <summary>
        /// Restores the values RefreshPurchaseStateNow last cached. Defaults when a key is absent:
        /// ads shown, removal not offered, consent and level from 0, date MinValue. On an exception
        /// the error is logged and values set before the failing read are kept.
        /// </summary>
        public static void InitPurchaseState()
        {
            try
            {
                var settings = XPlatform.AppSettings();
                var b1 = settings.GetBoolean("Cached2", true);
                ShowAds.Value = b1;

                var b2 = settings.GetBoolean("Cached3", false);
                CanRemoveAds.Value = b2;

                AdsConsent = (AdsConsent) settings.GetInt("Cached4", 0);
                AdsConsentDate = settings.GetDate("Cached5", DateTime.MinValue);

                SubscriptionLevel.Value = (AppSubscriptionLevel) settings.GetInt("Cached6", 0);
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
        }

        /// <summary>
        /// Stores the user's choice with today's date, time dropped. The date matters later:
        /// RefreshPurchaseStateNow resets a Declined to Unknown only when no date is recorded.
        /// </summary>
        public static void SaveAdsConsent(AdsConsent adsConsent)
        {
            AdsConsent = adsConsent;
            AdsConsentDate = DateTime.Now.Date;

            var settings = XPlatform.AppSettings();
            settings.SetInt("Cached4", (int)AdsConsent);
            settings.SetDate("Cached5", AdsConsentDate);
        }

        /// <summary>
        /// True for the one-time upgrade, the yearly no-ads subscription or any pro subscription,
        /// so a pro subscriber never sees ads.
        /// </summary>
        public static bool PurchasedRemoveAds
        {
            get
            {
                return XInAppBilling.IsPurchased(PRODUCTID_UPGRADE1) ||
                       XInAppBilling.IsPurchased("subs_noads_1y") ||
                       PurchasedUnlockPro;
            }
        }

        public static bool PurchasedUnlockPro
        {
            get
            {
                return XInAppBilling.IsPurchased("subs_pro1_1m") ||
                       XInAppBilling.IsPurchased("subs_pro2_1m") ||
                       XInAppBilling.IsPurchased("subs_pro3_1m");
            }
        }

        static XDelayedTask _delayedRefreshPurchaseState = new XDelayedTask(RefreshPurchaseStateNow, 100, repeat: true);
        /// <summary>
        /// Defers the refresh to the delayed task instead of running it inside the event handler.
        /// </summary>
        static void RefreshPurchaseState()
        {
            _delayedRefreshPurchaseState.Start();
        }
        static void RefreshPurchaseStateNow()
        {
            XLog.Cats(XInAppBilling.Cat, XLog.CatAdverts);

            // Billing not ready: InitializedRestore keeps the current CanRemoveAds, any other
            // status clears it, and every other value stays as cached.
            if (XInAppBilling.IabStatus != XInAppBillingStatus.Initialized)
            {
                if (XInAppBilling.IabStatus != XInAppBillingStatus.InitializedRestore)
                {
                    CanRemoveAds.Value = false;
                }
                return;
            }

            // Removal is offered only where ads can be shown at all.
            CanRemoveAds.Value = CanShowAds.Value;

            // The purchase list isn't loaded yet, so ShowAds and SubscriptionLevel keep their
            // cached values rather than dropping to unpaid defaults.
            if (XInAppBilling.PurchasedItemsStatus != XInAppBillingStatus.Initialized)
            {
                return;
            }

            bool purchasedRemoveAds = PurchasedRemoveAds;

            // Ads that can't be shown or are paid off are hidden and consent is marked Declined;
            // this marking never stamps a date.
            if (CanShowAds.Value == false)
            {
                ShowAds.Value = false;
                if (AdsConsent != AdsConsent.Declined)
                {
                    AdsConsent = AdsConsent.Declined;
                }
            }
            else if (purchasedRemoveAds)
            {
                ShowAds.Value = false;
                if (AdsConsent != AdsConsent.Declined)
                {
                    AdsConsent = AdsConsent.Declined;
                }
            }
            else
            {
                ShowAds.Value = true;

                // A Declined with no date was set by the branches above, not by SaveAdsConsent, so
                // it reverts to Unknown once ads show again. A Declined the user chose keeps its
                // date and stays.
                if (AdsConsent == AdsConsent.Declined && AdsConsentDate == DateTime.MinValue)
                {
                    AdsConsent = AdsConsent.Unknown;
                }
            }

            // The highest pro subscription wins: with both subs_pro1_1m and subs_pro3_1m
            // purchased, the level is Pro3.
            if (XInAppBilling.IsPurchased("subs_pro3_1m"))
            {
                SubscriptionLevel.Value = AppSubscriptionLevel.Pro3;
            }
            else if (XInAppBilling.IsPurchased("subs_pro2_1m"))
            {
                SubscriptionLevel.Value = AppSubscriptionLevel.Pro2;
            }
            else if (XInAppBilling.IsPurchased("subs_pro1_1m"))
            {
                SubscriptionLevel.Value = AppSubscriptionLevel.Pro1;
            }
            else if (purchasedRemoveAds)
            {
                SubscriptionLevel.Value = AppSubscriptionLevel.NoAds;
            }
            else
            {
                SubscriptionLevel.Value = AppSubscriptionLevel.None;
            }

            // Only changed values are written back. The consent date is not written here;
            // SaveAdsConsent stores it.
            try
            {
                var settings = XPlatform.AppSettings();

                var b1 = settings.GetBoolean("Cached2", true);
                var b2 = settings.GetBoolean("Cached3", false);

                if (ShowAds.Value != b1)
                {
                    settings.SetBoolean("Cached2", ShowAds.Value);
                }
                if (CanRemoveAds.Value != b2)
                {
                    settings.SetBoolean("Cached3", CanRemoveAds.Value);
                }

                var adsConsent = (AdsConsent) settings.GetInt("Cached4", 0);
                if (AdsConsent != adsConsent)
                {
                    settings.SetInt("Cached4", (int)AdsConsent);
                }

                if (settings.GetInt("Cached6", 0) != (int)SubscriptionLevel.Value)
                {
                    settings.SetInt("Cached6", (int)SubscriptionLevel.Value);
                }
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
        }

        private static void XInAppBilling_BillingEvent(object sender, XInAppBillingEventArgs e)
        {
            RefreshPurchaseState();
        }

        private static void CanShowAds_Changed()
        {
            RefreshPurchaseState();
        }

        /// <summary>
        /// With no argument this returns the Pro3 limit of 200. An unlisted level logs an internal
        /// error and falls back to 18, the None limit.
        /// </summary>
        public static int GetMaxPlayers(AppSubscriptionLevel subsLevel = AppSubscriptionLevel.Pro3)
        {
            switch (subsLevel)
            {
                case AppSubscriptionLevel.None: return 18;
                case AppSubscriptionLevel.NoAds: return 36;
                case AppSubscriptionLevel.Pro1: return 50;
                case AppSubscriptionLevel.Pro2: return 100;
                case AppSubscriptionLevel.Pro3: return 200;
            }

            XLog.InternalError($"GetMaxPlayers: Unsupported Subscription Level '{subsLevel}'");
            return 18;
        }
    }
}
