/*
 * Sets up the app's root view, which hosts the main blinds view alongside an ad area. The
 * constructor creates the main view from the blinds model, configures the ad view when one exists,
 * and mirrors the app's ad and purchase state. It then follows later ShowAds changes, applies the
 * chosen ad consent, and styles the ad area from the theme. Only after all that does it install
 * the main view.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.StartView;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Extras.Ads;
using Android.Content;
using BrameVan.BlindsAreUp.Views.XTableViews;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Views.MessageDialogViews;
using BrameVan.BlindsAreUp.Views.ControlViews;
using BrameVan.BlindsAreUp.Views.Dialogs;
using BrameVan.BlindsAreUp.Views.BlindsDisplayViews;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts;
using Oakplay;
using BrameVan.BlindsAreUp.Views.BlindsListView;

namespace BrameVan.BlindsAreUp
{
	public partial class RalleDexAppView : XAdsAppView
	{
	    public RalleDexAppView(XBlindsModel blindsModel) : base("AppView")
	    {
            FillParent = true;

            _mainView = new Views.XMainView(blindsModel);

		    if (AdsView != null)
		    {
		        AdsView.AdUnitId = App.AdUnitId;
		        AdsView.TestDeviceIds = AndroidDevices.DeviceIds;
		    }

            App.CanShowAds.Value = CanShowAds;
            App.InitPurchaseState();
		    App.ShowAds.Changed += App_ShowAds_Changed;
		    if (AdsView != null)
		    {
		        // Any consent value other than these two leaves the ad view's consent setting as
		        // it was.
		        if (App.AdsConsent == AdsConsent.NonPersonalisedAds)
		        {
		            AdsView.PersonalisedAdsConsentGiven = false;
		        }
		        else if (App.AdsConsent == AdsConsent.PersonalisedAds)
		        {
		            AdsView.PersonalisedAdsConsentGiven = true;
		        }
            }
		    // This sets the initial value; App_ShowAds_Changed keeps it in step after that.
		    ShowAds = App.ShowAds.Value;

		    Theme.ColorsChanged += OnThemeColorsChanged;
            // Called once here so the ad area is styled before any theme change event arrives.
            OnThemeColorsChanged();
            MainView = _mainView;
		}

        void App_ShowAds_Changed(object sender, EventArgs e)
        {
            ShowAds = App.ShowAds.Value;
        }

		public Views.XMainView MainAppView => _mainView;


        void OnThemeColorsChanged() {
			// The ad background is always dim gray darkened by 0.45, while the border colour
			// follows the theme.
			AdsViewBackColor = XUtils.Darken(Color.DimGray, 0.45);
			AdsViewBorderColor = Theme.MainBorderColor;
			AdsViewBorderThickness = 1;
		}
	} // class RalleDexAppView : XAdsAppView
} // BrameVan.BlindsAreUp
