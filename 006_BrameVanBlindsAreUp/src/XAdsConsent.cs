/*
 * Tracks the user's ads consent status and the date it was last confirmed, caches both in app
 * settings, and exposes observable flags for ads. InitEventHandlers must run first: the
 * observables start as null, and SetCanBeginLoadingAds reads CanBeginLoadingAds.Value.
 * LoadAdsConsentCachedValues restores the cached answer. ShowIfNeededAsync or ShowAsync then asks
 * the registered IAdsConsent service, saves any confirmed status and sets CanBeginLoadingAds.
 * Every actual change of status raises AdsConsentChanged.
 */
using System;
using System.Threading.Tasks;
using XLib;
using XLib.Extras.Ads;
using XLib.Services.AdsConsent;

namespace BrameVan.BlindsAreUp
{
    static public class XAdsConsent
    {
        static public void InitEventHandlers()
        {
            // Recreates all four observables with their starting values, so calling this again
            // drops any handlers attached to the previous instances.
            CanShowAds          = new XObservable<bool>(true);
            ShowAds             = new XObservable<bool>(true);
            CanRemoveAds        = new XObservable<bool>(false);
            CanBeginLoadingAds  = new XObservable<bool>(false);
        }

        private static AdsConsentStatus _adsConsent = AdsConsentStatus.Unconfirmed;
        public static DateTime _adsConsentDate = DateTime.MinValue;

        static public event Action AdsConsentChanged;

        static public XObservable<bool> CanShowAds = null;
        static public XObservable<bool> ShowAds = null;
        static public XObservable<bool> CanRemoveAds = null;
        static public XObservable<bool> CanBeginLoadingAds = null;

        static public AdsConsentStatus AdsConsent
        {
            get
            {
                return _adsConsent;
            }
            private set
            {
                // The event fires only when the status really changes, so assigning the same value
                // is silent.
                if (_adsConsent != value)
                {
                    _adsConsent = value;
                    AdsConsentChanged?.Invoke();
                }
            }
        }

        static public DateTime AdsConsentDate
        {
            private set
            {
                _adsConsentDate = value;
            }
            get
            {
                return _adsConsentDate;
            }
        }

        /// <summary>
        /// Stored values are read with Unconfirmed and MinValue as defaults; a known cached answer lets
        /// ads begin loading before the prompt is shown again.
        /// </summary>
        static public void LoadAdsConsentCachedValues(XLib.ISettings settings)
        {
            // Assigning through the property raises AdsConsentChanged when the cached status
            // differs from the current one.
            AdsConsent = (AdsConsentStatus)settings.GetInt("Cached4", (int)AdsConsentStatus.Unconfirmed);
            AdsConsentDate = settings.GetDate("Cached5", DateTime.MinValue);
            if (AdsConsent != AdsConsentStatus.Unconfirmed)
            {
                SetCanBeginLoadingAds();
            }
        }

        static public void SaveAdsConsent(AdsConsentStatus adsConsent, bool saveDate = true)
        {
            ISettings settings = XPlatform.AppSettings();
            // The status is written to settings only when it changed, and the property setter
            // raises AdsConsentChanged.
            if (AdsConsent != adsConsent)
            {
                AdsConsent = adsConsent;
                settings.SetInt("Cached4", (int)AdsConsent);
            }
            // The date is stored at day precision, so the age check in IsAdsConsentOutOfDate
            // counts whole days.
            if (saveDate)
            {
                AdsConsentDate = DateTime.Now.Date;
                settings.SetDate("Cached5", AdsConsentDate);
            }
        }

        static public bool IsAdsConsentOutOfDate()
        {
            // MinValue means no consent date was ever saved, which always counts as out of date.
            if (AdsConsentDate == DateTime.MinValue)
            {
                return true;
            }
            var durationSinceLastConsent = DateTime.Now.Date - AdsConsentDate;
            var maxDaysSinceLastConsent = 366;
            // Whole days are compared against 366: a date 366 days ago is still current, and one
            // 367 days ago is out of date.
            if ((int)durationSinceLastConsent.TotalDays > maxDaysSinceLastConsent)
                return true;
            return false;
        }

        static public async Task ShowIfNeededAsync()
        {
            IAdsConsent adsConsent = GetAdsConsentService();
            if (!XLog.AssertNotNull(adsConsent, nameof(adsConsent), nameof(ShowIfNeededAsync)))
                return;

            // The service decides first whether a prompt is needed. The prompt is forced only when
            // none was shown, consent is required, the saved date is stale and the consent system
            // is enabled.
            bool asked = await adsConsent.ShowIfNecessaryAsync();
            if (!asked && 
                adsConsent.AdsConsentStatus != AdsConsentStatus.NotRequired &&
                IsAdsConsentOutOfDate() &&
                !DisableConsentSystem)
            {
                asked = await adsConsent.ShowAsync();
            }

            // An Unconfirmed status is never saved, so the cached answer stays as it was.
            if (adsConsent.AdsConsentStatus != AdsConsentStatus.Unconfirmed)
            {
                // Passing asked as saveDate refreshes the stored date only when a prompt was
                // actually shown.
                SaveAdsConsent(adsConsent.AdsConsentStatus, asked);
            }

            // Ads may start loading after this even if consent is still Unconfirmed.
            SetCanBeginLoadingAds();
        }

        static public async Task<bool> ShowAsync()
        {
            IAdsConsent adsConsent = GetAdsConsentService();
            if (!XLog.AssertNotNull(adsConsent, nameof(adsConsent), nameof(ShowAsync)))
                return false;

            // Always shows the prompt, then saves the resulting status the same way
            // ShowIfNeededAsync does.
            var asked = await adsConsent.ShowAsync();
            if (adsConsent.AdsConsentStatus != AdsConsentStatus.Unconfirmed)
            {
                SaveAdsConsent(adsConsent.AdsConsentStatus, asked);
            }

            SetCanBeginLoadingAds();

            return asked;
        }

        static public bool DisableConsentSystem
        {
            get
            {
                // Reads false when no IAdsConsent service is registered.
                return GetAdsConsentService()?.DisableConsentSystem ?? false;
            }
            set
            {
                var adsConsent = GetAdsConsentService();
                // Setting the value does nothing when no service is registered or the value is
                // unchanged.
                if (adsConsent != null && adsConsent.DisableConsentSystem != value)
                {
                    adsConsent.DisableConsentSystem = value;
                }
            }
        }

        static private IAdsConsent GetAdsConsentService()
        {
            return XLib.Services.XServices.Get<IAdsConsent>();
        }

        static private void SetCanBeginLoadingAds()
        {
            // Writes only on the first change to true, so repeated calls do not set the observable
            // again.
            if (!CanBeginLoadingAds.Value)
                CanBeginLoadingAds.Value = true;
        }
    }
}
