/*
 * Root application view: builds the main view from the blinds model, configures the ad banner's
 * unit, test devices and personalised-ad consent, keeps ShowAds in step with the app setting, and
 * restyles the ad area on theme changes.
 */
using System.Drawing;
using Gartario;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Main;
using XLib;
using XLib.Extras.Ads;
using XLib.Views;

namespace BrameVan.BlindsAreUp
{
    public partial class RalleDexAppView : XAdsAppView
    {
        public RalleDexAppView( XBlindsModel blindsModel )
            : base( "AppView" )
        {
            FillParent = true;

            _mainView = new XMainView( blindsModel );

            // init ads
            if ( AdsView != null )
            {
                AdsView.AdUnitId = AppConfig.AdUnitId;
                AdsView.TestDeviceIds = AndroidDevices.DeviceIds;
            }

            AppConfig.CanShowAds.Value = CanShowAds;
            AppConfig.ShowAds.Changed += App_ShowAds_Changed;

            // Ads view
            if ( AdsView != null )
            {
                // Any other consent value leaves the ad view's setting as it was.
                if ( AppConfig.AdsConsent == AdsConsent.NotGiven ) AdsView.PersonalisedAdsConsentGiven = false;
                else if ( AppConfig.AdsConsent == AdsConsent.Given ) AdsView.PersonalisedAdsConsentGiven = true;
            }

            // The current setting is applied once here, and later changes arrive through
            // App_ShowAds_Changed.
            ShowAds = AppConfig.ShowAds.Value;

            Theme.ColorsChanged += OnThemeColorsChanged;
            // Called directly once so the colours are set before the first theme change.
            OnThemeColorsChanged();

            MainView = _mainView;
        }

        private void App_ShowAds_Changed() => ShowAds = AppConfig.ShowAds.Value;

        private void OnThemeColorsChanged()
        {
            AdsViewBackColor = Color.Black;
            AdsViewBorderColor = Theme.MainBorderColor;
            AdsViewBorderThickness = 1;
        }

        public XMainView MainAppView => _mainView;
    }
}
