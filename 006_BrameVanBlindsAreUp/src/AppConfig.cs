/*
 * Holds app-wide feature switches, product identifiers, per-tier limits and the current
 * subscription level, and works out that level and ad visibility from in-app billing purchases.
 * The static constructor builds a delayed task and hooks billing events; billing events and
 * changes to CanShowAds both go through RefreshPurchaseState, which starts that task to run
 * RefreshPurchaseStateNow. InitEventHandlers must run before InitPurchaseState or any feature or
 * limit check, because SubscriptionLevel is null until it creates it. InitPurchaseState restores
 * cached values from app settings at start-up, and a successful refresh recomputes them and writes
 * back only the keys whose values changed.
 */
using System;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Extras.Ads;

namespace BrameVan.BlindsAreUp
{
	public static class AppConfig
	{
		static AppConfig()
		{
			// Refreshes run through this task instead of inline, so a billing event or an ads
			// change only starts it and the work happens in RefreshPurchaseStateNow.
			_delayedRefreshPurchaseState = new XDelayedTask(RefreshPurchaseStateNow, 100, true, true);
			XInAppBilling.BillingEvent += new EventHandler<XInAppBillingEventArgs>(XInAppBilling_BillingEvent);
		}

		public static string BetaVersionText = "";
		/// <summary>
		/// Both null and empty text count as a release build.
		/// </summary>
		public static bool IsBetaVersion { get { return !string.IsNullOrEmpty(BetaVersionText); } }

		public static bool OfferPro3BetaTesterReward = false;

		/// <summary>
		/// These gates compare the enum's underlying order, so any level declared at or above Pro1
		/// passes; with SubscriptionLevel still null they throw.
		/// </summary>
		public static bool UserHasFeatureEarlyWarningAlarm { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureImportBackgroundImages { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureImportExport { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureAutoPrizeCount { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureEarlyBirds { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureNotifications { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureAddRemovePlayersInDatabase { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }
		public static bool UserHasFeatureImportLeagueGame { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro1; } }

		public static bool UserHasFeatureHideSystemBars { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2; } }
		public static bool UserHasFeatureCastBlindsDisplay { get { return SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2; } }

		/// <summary>
		/// Both gates also need EnableWebServerFeature, which is fixed at false, so they return
		/// false at every level.
		/// </summary>
		public static bool UserHasFeatureServerRemoteControl { get { return EnableWebServerFeature && SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2; } }
		public static bool UserHasFeatureServerRemoteDisplay { get { return EnableWebServerFeature && SubscriptionLevel.Value >= AppSubscriptionLevel.Pro2; } }

		public static void InitEventHandlers()
		{
			XAdsConsent.InitEventHandlers();

			// Creates a fresh observable at None, so anything subscribed to a previous instance no
			// longer sees changes.
			SubscriptionLevel = new XObservable<AppSubscriptionLevel>(AppSubscriptionLevel.None);
			SubscriptionLevel.NotifyOnUIThread = true;

			// Removing before adding keeps a single handler attached even when this method runs
			// more than once.
			XAdsConsent.CanShowAds.Changed -= CanShowAds_Changed;
			XAdsConsent.CanShowAds.Changed += CanShowAds_Changed;
		}

		public static XBitmap _iconApp = null;
		/// <summary>
		/// Loaded from the embedded resource on first access and reused after that.
		/// </summary>
		public static XBitmap AppIcon { get { if (_iconApp == null) { _iconApp = XBitmap.FromResource(typeof(AppConfig).Assembly, "Images.BlindsAreUpIcon-512.png"); } return _iconApp; } }

		public static XBitmap _iconNoAds = null;
		public static XBitmap NoAdsIcon { get { if (_iconNoAds == null) { _iconNoAds = XBitmap.FromResource(typeof(AppConfig).Assembly, "Images.NoAds.png"); } return _iconNoAds; } }

		public static XBitmap _iconCasting = null;
		public static XBitmap CastingIcon { get { if (_iconCasting == null) { _iconCasting = XBitmap.FromResource(typeof(AppConfig).Assembly, "Images.ic_cast_black_36dp.png"); } return _iconCasting; } }

		public static void InitPurchaseState()
		{
			try
			{
				var settings = XPlatform.AppSettings();

				// Restores the last saved state so ads and tier are known before billing reports;
				// missing keys mean ads shown, removal not offered and level None. An exception is
				// logged and leaves any values already set in place.
				bool canShowAds = settings.GetBoolean("Cached2", defaultValue: true); XAdsConsent.ShowAds.Value = canShowAds;
				bool canRemoveAds = settings.GetBoolean("Cached3", defaultValue: false); XAdsConsent.CanRemoveAds.Value = canRemoveAds;
				XAdsConsent.LoadAdsConsentCachedValues(settings);
				SubscriptionLevel.Value = (AppSubscriptionLevel)settings.GetInt("Cached6", (int)AppSubscriptionLevel.None);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public static bool AdsOnly = false;
		public static string AdUnitId = null;
		public static string PRODUCTID_UPGRADE1 = "upgrade1";
		public static readonly string PRODUCTID_SUBS_NOADS_1Y = "subs_noads_1y";
		public static readonly string PRODUCTID_SUBS_PRO1_1M = "subs_pro1_1m";
		public static readonly string PRODUCTID_SUBS_PRO2_1M = "subs_pro2_1m";
		public static readonly string PRODUCTID_SUBS_PRO3_1M = "subs_pro3_1m";
		public static readonly string[] InAppProductIds = { PRODUCTID_UPGRADE1, "inapp_pro3_beta_reward" };
		public static readonly string[] SubsProductIds = { "subs_noads_1y", "subs_pro1_1m", "subs_pro2_1m", "subs_pro3_1m" };

		/// <summary>
		/// True for the one-off upgrade, the no-ads subscription, or any purchase that counts as
		/// Pro.
		/// </summary>
		public static bool PurchasedRemoveAds { get { return (XInAppBilling.IsPurchased(PRODUCTID_UPGRADE1) || XInAppBilling.IsPurchased("subs_noads_1y") || PurchasedUnlockPro); } }
		public static bool PurchasedUnlockPro { get { return (XInAppBilling.IsPurchased("subs_pro1_1m") || XInAppBilling.IsPurchased("subs_pro2_1m") || XInAppBilling.IsPurchased("subs_pro3_1m") || XInAppBilling.IsPurchased("inapp_pro3_beta_reward")); } }

		public static XObservable<AppSubscriptionLevel> SubscriptionLevel = null;
		public static bool EnableSeatingWarnings = true;
		public static readonly bool EnablePublishFeature = false;
		public static readonly bool EnableInfoCatLoggingFeature = false;
		public static readonly bool EnableStatsSettingsPage = false;
		public static readonly bool EnableTourneyLog = false;
		public static readonly bool EnableWebServerFeature = false;
		public static readonly bool EnablePokerStrategyTools = false;

		public static readonly string CatBlinds = "Blinds";
		public static readonly string CatPublish = "Publish";

		static XDelayedTask _delayedRefreshPurchaseState;
		static void RefreshPurchaseState() { _delayedRefreshPurchaseState.Start(); }
		/// <summary>
		/// Applies changes only once billing has initialised, then persists the outcome; the Failed
		/// and default cases change values but return before the save block, so cached settings
		/// keep their older values.
		/// </summary>
		static void RefreshPurchaseStateNow()
		{
			// If any ads observable is missing, nothing is changed or saved.
			if (!XLog.AssertNotNull(XAdsConsent.CanShowAds, "CanShowAds", "RefreshPurchaseStateNow")) { return; }
			if (!XLog.AssertNotNull(XAdsConsent.CanRemoveAds, "CanRemoveAds", "RefreshPurchaseStateNow")) { return; }
			if (!XLog.AssertNotNull(XAdsConsent.ShowAds, "ShowAds", "RefreshPurchaseStateNow")) { return; }

			XLog.Cats(XInAppBilling.Cat, XLog.CatAdverts);
			switch (XInAppBilling.IabStatus)
			{
				case XInAppBillingStatus.Initialised:
					// Ad removal is offered only when ads could be shown at all.
					XAdsConsent.CanRemoveAds.Value = XAdsConsent.CanShowAds.Value;
					if (XInAppBilling.PurchasedItemsStatus == XInAppBillingStatus.Initialised)
					{
						bool purchasedRemoveAds = PurchasedRemoveAds;

						// Ads show only when CanShowAds is true and nothing that removes ads was
						// bought; whenever ads are hidden the consent system is switched off too.
						if (XAdsConsent.CanShowAds.Value == true)
						{
							if (purchasedRemoveAds == true)
							{
								XAdsConsent.ShowAds.Value = false;
								XAdsConsent.DisableConsentSystem = true;
							}
							else
							{
								XAdsConsent.ShowAds.Value = true;
								XAdsConsent.DisableConsentSystem = false;
							}
						}
						else
						{
							XAdsConsent.ShowAds.Value = false;
							XAdsConsent.DisableConsentSystem = true;
						}

						// The highest tier wins: a user holding both subs_pro1_1m and subs_pro3_1m
						// gets Pro3, and one holding only upgrade1 gets NoAds.
						if (XInAppBilling.IsPurchased("subs_pro3_1m") || XInAppBilling.IsPurchased("inapp_pro3_beta_reward"))
							SubscriptionLevel.Value = AppSubscriptionLevel.Pro3;
						else if (XInAppBilling.IsPurchased("subs_pro2_1m"))
							SubscriptionLevel.Value = AppSubscriptionLevel.Pro2;
						else if (XInAppBilling.IsPurchased("subs_pro1_1m"))
							SubscriptionLevel.Value = AppSubscriptionLevel.Pro1;
						else if (purchasedRemoveAds == true)
							SubscriptionLevel.Value = AppSubscriptionLevel.NoAds;
						else
							SubscriptionLevel.Value = AppSubscriptionLevel.None;
					}
					else
					{
						// The purchase list is not ready yet, so values stay as they are until a
						// later refresh.
						return;
					}
					break;
				case XInAppBillingStatus.Initialising:
					return;
				// Billing failed: fall back to ads shown and level None, without updating the
				// cache.
				case XInAppBillingStatus.Failed:
					XAdsConsent.CanRemoveAds.Value = false;
					XAdsConsent.ShowAds.Value = true;
					SubscriptionLevel.Value = AppSubscriptionLevel.None;
					return;
				default:
					XAdsConsent.CanRemoveAds.Value = false;
					return;
			}

			// Each key is written only when the stored value differs from the current one.
			try
			{
				var settings = XPlatform.AppSettings();
				var savedCanShowAds = settings.GetBoolean("Cached2", defaultValue: true);
				var savedCanRemoveAds = settings.GetBoolean("Cached3", defaultValue: false);
				if (XAdsConsent.ShowAds.Value != savedCanShowAds) settings.SetBoolean("Cached2", XAdsConsent.ShowAds.Value);
				if (XAdsConsent.CanRemoveAds.Value != savedCanRemoveAds) settings.SetBoolean("Cached3", XAdsConsent.CanRemoveAds.Value);
				var savedConsent = (AdsConsentStatus)settings.GetInt("Cached4", (int)AdsConsentStatus.Unconfirmed);
				// Consent is saved when it differs from the value stored under Cached4, which
				// defaults to Unconfirmed.
				if (XAdsConsent.AdsConsent != savedConsent) XAdsConsent.SaveAdsConsent(XAdsConsent.AdsConsent, false);

				if (settings.GetInt("Cached6", (int)AppSubscriptionLevel.None) != (int)SubscriptionLevel.Value) { settings.SetInt("Cached6", (int)SubscriptionLevel.Value); }
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

        private static void XInAppBilling_BillingEvent(Object sender, XInAppBillingEventArgs e) { RefreshPurchaseState(); }
        private static void CanShowAds_Changed() { RefreshPurchaseState(); }

        /// <summary>
        /// Player limit per level; an unknown level is logged as an internal error and gets the
        /// None limit of 18.
        /// </summary>
        public static int GetMaxEntries(AppSubscriptionLevel a)
		{
			switch (a)
			{
				case AppSubscriptionLevel.None: return 18;
				case AppSubscriptionLevel.NoAds: return 36;
				case AppSubscriptionLevel.Pro1: return 50;
				case AppSubscriptionLevel.Pro2: return 100;
				case AppSubscriptionLevel.Pro3: return 200;
				default:
					XLog.InternalError($"GetMaxEntries: Unsupported Subscription Level '{a}'");
					return 18;
			}
		}

		/// <summary>
		/// Same player limits as the single-argument overload, plus a table limit: 2 for None and
		/// 10 at every paid level, read from the current SubscriptionLevel.
		/// </summary>
		public static void GetMaxEntries(out int maxPlayers, out int xmaxTables)
		{
			switch (SubscriptionLevel.Value)
			{
				case AppSubscriptionLevel.None:
					maxPlayers = 18;
					xmaxTables = 2;
					break;
				case AppSubscriptionLevel.NoAds:
					maxPlayers = 36;
					xmaxTables = 10;
					break;
				case AppSubscriptionLevel.Pro1:
					maxPlayers = 50;
					xmaxTables = 10;
					break;
				case AppSubscriptionLevel.Pro2:
					maxPlayers = 100;
					xmaxTables = 10;
					break;
				case AppSubscriptionLevel.Pro3:
					maxPlayers = 200;
					xmaxTables = 10;
					break;
				default:
					XLog.Error($"GetMaxEntries: Unsupported SubscriptionLevel ({SubscriptionLevel})");
					maxPlayers = 18;
					xmaxTables = 2;
					break;
			}
		}

		/// <summary>
		/// Uses the current level; all three Pro levels share the 200 limit.
		/// </summary>
		public static int GetMaxDatabasePlayers() { return GetMaxDatabasePlayers(SubscriptionLevel.Value); }
		public static int GetMaxDatabasePlayers(AppSubscriptionLevel a)
		{
			switch (a)
			{
				case AppSubscriptionLevel.None: return 6;
				case AppSubscriptionLevel.NoAds: return 50;
				case AppSubscriptionLevel.Pro1: return 200;
				case AppSubscriptionLevel.Pro2: return 200;
				case AppSubscriptionLevel.Pro3: return 200;
				default:
					XLog.InternalError($"GetMaxDatabasePlayers: Unsupported Subscription Level '{a}'");
					return 6;
			}
		}
	}
}
