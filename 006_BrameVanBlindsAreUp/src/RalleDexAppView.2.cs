/*
 * Builds the application's root view around a main view created from the blinds model. It wires
 * the ads area to app-wide settings: ad unit, test devices, personalised-ads consent and whether
 * ads show. Later changes to the ShowAds setting and to theme colours are picked up through event
 * handlers.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views;
using BrameVan.BlindsAreUp.Views.Main;
using XLib;
using XLib.Extras.Ads;
using XLib.Views;

namespace BrameVan.BlindsAreUp
{
	public partial class RalleDexAppView : XAdsAppView
	{
		public RalleDexAppView(XBlindsModel blindsModel)
			: base("AppView")
		{
			this.FillParent = true;
			_mainView = new XMainView(blindsModel);

			// The ads view may be absent, so every ads-specific setting is guarded.
			if (this.AdsView != null)
			{
				this.AdsView.AdUnitId = BrameVan.BlindsAreUp.App.AdUnitId;
				this.AdsView.TestDeviceIds = Gartario.AndroidDevices.DeviceIds;
			}

			App.CanShowAds.Value = this.CanShowAds;
			App.ShowAds.Changed += App_ShowAds_Changed;

			if (this.AdsView != null)
			{
				// Consent values other than No and Yes leave the ads view's consent setting as it
				// is.
				if (App.AdsConsent == AdsConsent.No)
					this.AdsView.PersonalisedAdsConsentGiven = false;
				else if (App.AdsConsent == AdsConsent.Yes)
					this.AdsView.PersonalisedAdsConsentGiven = true;
			}

			this.ShowAds = App.ShowAds.Value;

			Theme.ColorsChanged += OnThemeColorsChanged;
			// Called once directly so the ads area gets its colours before any theme change fires.
			OnThemeColorsChanged();

			this.MainView = _mainView;
		}

		void App_ShowAds_Changed()
		{
			this.ShowAds = App.ShowAds.Value;
		}

		public XMainView MainAppView
		{
			get { return _mainView; }
		}

		private void OnThemeColorsChanged()
		{
			this.AdsViewBackColor = Color.Black;
			this.AdsViewBorderColor = Theme.MainBorderColor;
			this.AdsViewBorderThickness = 1;
		}
	}
}
