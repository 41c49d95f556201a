/*
 * Builds the About navigation page as one vertically scrolling linear layout. The constructor adds
 * the header (logo, app info, Upgrades and What's New buttons) and a loading message right away,
 * then sets the layout as the page content. The support, privacy, credits and error-log sections
 * and the end of the page are added later, from OnFirstAppearanceBackgroundThread. Two buttons
 * follow state that can change after creation: the Upgrades button is bound to the view model's
 * ShowUpgradeButton, and the ads-consent button listens to XAdsConsent.ShowAds.Changed.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
	/// <summary>
	/// Displays the "About" nav page.
	/// </summary>
	public partial class AboutPage : BaseNavPage
	{
		/// <summary>
		/// 80% of the base FontSize, so a FontSize of 20 gives 16; secondary text lines and the
		/// smaller section buttons use it.
		/// </summary>
		private readonly float _fontSizeSmaller;
		private readonly XLinearLayoutView _pageLayout;
		/// <summary>
		/// Not readonly because CreateSection_Privacy assigns it after the constructor, and
		/// UpdateAdsConsentButton reads it.
		/// </summary>
		private XCustomButton _btnAdsConsent;

		public AboutPage (XPagesViewModel controlsViewModel) : base ("AboutNavPage", controlsViewModel)
		{
			this.Title = "About - Blinds Are Up!";

			// This must be set before CreateSection_LogoAppInfoAndButtons runs, because the
			// header's secondary lines use it.
			this._fontSizeSmaller = FontSize * 0.8f;
			this._pageLayout = new XLinearLayoutView();
			this._pageLayout.VerticalScrolling = true;

			this.CreateSection_LogoAppInfoAndButtons();
			// The header is added before the loading message, and the background sections are
			// appended after both.
			this.AddLoadingMessage (this._pageLayout);

			this.ContentView = this._pageLayout;		
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			// The order of these calls sets the on-page order of the sections below the header.
			this.AddSection (this._pageLayout, this.CreateSection_Support);
			this.AddSection (this._pageLayout, this.CreateSection_Privacy);
			this.AddSection (this._pageLayout, this.CreateSection_Credits);
			this.AddSection (this._pageLayout, this.CreateSection_ErrorLog);
			this.AddEndOfPage (this._pageLayout);
		}

		private void CreateSection_LogoAppInfoAndButtons()
		{
			XBitmap logo = AppConfig.AppIcon;
			// These checks expect a 512x512 source icon, although the displayed size is overridden
			// below.
			XLog.AssertEqual (logo.Width, 512, "logo.Width");
			XLog.AssertEqual (logo.Height, 512, "logo.Height");

			// The logo is drawn as a square four times the font size in pixels, so 16 px gives
			// 64x64.
			var logoWH = this.FontSizePixels * 4;
			var logoView = new XBitmapView();
			logoView.Image = logo;
			logoView.OverrideImageSize = new Size (logoWH, logoWH);

			var appInfo = new XLinearLayoutView();
			var lineAppName = this.NewTextView ("Blinds Are Up!", FontSize);
			lineAppName.Font.Bold = true;
			appInfo.Add (lineAppName);
			appInfo.Add (this.NewTextView (string.Format("Version {0}", XPlatform.AppVersion + AppConfig.BetaVersionText), this._fontSizeSmaller));
			appInfo.Add (this.NewTextView ("Developed by Sam Rivers", this._fontSizeSmaller));
			appInfo.Add (this.NewTextView (XPlatform.AppCopyright, this._fontSizeSmaller));

			var btnUpgrades = this.NewScreenButton (XPageViewType.Upgrades, null, navigate: true);
			btnUpgrades.WidthFillParent = false;
			btnUpgrades.Margins = new XThickness (0,0, 0,0);
			// This button's visibility depends on a user entitlement, so it can change after this page is created.
			this.BindAndRunNow (this.ControlsViewModel, "ShowUpgradeButton", () => {
				btnUpgrades.Visible = this.ControlsViewModel.ShowUpgradeButton;});

			var btnWhatsNew = this.NewScreenButton ("What's New");
			btnWhatsNew.Image = XBitmap.FromResource (this.GetType().Assembly, "Bullhorn.png");
			btnWhatsNew.WidthFillParent = false;
			btnWhatsNew.Margins = btnWhatsNew.Margins.WithLeftSetTo (18);
			btnWhatsNew.Click += delegate {
				// The returned task is discarded, so the click handler does not wait for the
				// dialog.
				_ = RalleDexApp.ShowWhatsNewAsync(true);
			};

			var table = new XTableLayoutView();
			table.WidthFillParent = true;
			// Columns 0 and 3 stay empty on either side, while the logo and app info align right
			// and left against the boundary between columns 1 and 2.
			table.SetCellView (0, 0, null);
			table.SetCellView (0, 1, logoView);
			table.SetCellView (0, 2, appInfo);
			table.SetCellView (0, 3, null);

			// This empty text view fills row 1, which leaves a blank row between the app info and
			// the buttons.
			table.SetCellView (1, 1, new XTextView (""));
			table.SetCellView (2, 1, btnUpgrades);
			table.SetCellView (2, 2, btnWhatsNew);

			table.SetColumnWidths (new float[]{1,-1,-1,1});
			table.Margins = new XThickness (9, 18, 9, 18);
			table.SetCellAlignment (logoView, XContentAlignment.MiddleRight);
			table.SetCellAlignment (appInfo, XContentAlignment.MiddleLeft);
			table.SetCellAlignment (btnUpgrades, XContentAlignment.MiddleRight);
			table.SetCellAlignment (btnWhatsNew, XContentAlignment.MiddleLeft);
			this._pageLayout.Add (table);
		}

		private void CreateSection_Support()
		{
			this._pageLayout.Add (Theme2.HeadingDivider ("Support"));
			this._pageLayout.Add (Theme2.Text ("Visit the Blinds Are Up! website:"));
			this._pageLayout.Add (Theme2.LinkLabel ("Guide - Getting Started", "http://blindsareup.example/poker-timer-getting-started/", 18));
			this._pageLayout.Add (Theme2.LinkLabel ("FAQ - Common questions, hints and tips", "http://blindsareup.example/faq/", 18));
			this._pageLayout.Add (Theme2.LinkLabel ("Contact - Get in touch with the developer", "http://blindsareup.example/contact/", 18));
		}

		private void CreateSection_Privacy()
		{
			this._pageLayout.Add (Theme2.HeadingDivider ("Privacy"));

			this._btnAdsConsent = new XCustomButton ("Privacy and Data Protection", () => {
				_ = RalleDexAdsConsentForm.ShowConsentFormWithCloseButtonAsync();});
			this._btnAdsConsent.Margins = new XThickness (Theme2.ButtonIndent);
			this._btnAdsConsent.FontSize = this._fontSizeSmaller;
			// With this subscription, later consent changes also update visibility. The field is
			// assigned first because the handler reads it.
			XAdsConsent.ShowAds.Changed += this.UpdateAdsConsentButton;
			this.UpdateAdsConsentButton();

			var linkPrivacy = Theme2.LinkLabel ("Privacy Policy on BlindsAreUp.example", "http://blindsareup.example/privacy-policy/", 18);

			this._pageLayout.Add (this._btnAdsConsent);
			this._pageLayout.Add (linkPrivacy);
		}

		private void CreateSection_Credits()
		{
			this._pageLayout.Add (Theme2.HeadingDivider ("Credits"));
			this._pageLayout.Add (Theme2.Text ("Tannoy and Marimba sounds from ZapSplat.com."));
		}

		private void CreateSection_ErrorLog()
		{
			this._pageLayout.Add (Theme2.HeadingDivider ("Session Error Info"));

			var btnShowErrorLog = new XCustomButton ("Show Error Log", this.ShowErrorLog);
			btnShowErrorLog.Margins = new XThickness (Theme2.ButtonIndent, 9, 9, 0);
			btnShowErrorLog.FontSize = this._fontSizeSmaller;
			this._pageLayout.Add (btnShowErrorLog);
		}

		private XTextView NewTextView (string text, float fontSize)
		{
			var label = new XTextView (text);
			label.WordWrap = false;
			label.FontSize = fontSize;
			label.PaddingAll = 0;
			label.Margins = new XThickness (18, 0, 0, 0);
			return label;
		}

		private void ShowErrorLog()
		{
			XMessageBox box = new XMessageBox();
			box.Caption = "Error Log";
			// A null or empty log shows "No errors!" instead of an empty box.
			if (string.IsNullOrEmpty (XLog.RecentErrors)) {
				box.Text = "No errors!";
			} else {
				box.Text = XLog.RecentErrors;
			}
			box.Buttons = XMessageBoxButtons.None;
			box.Show();
		}

		private void UpdateAdsConsentButton()
		{
			// The button shows only while ads are on, and only on Android or in a debug build, so
			// a non-Android release build hides it even when ShowAds is true.
			this._btnAdsConsent.Visible = (XPlatform.IsAndroid || XPlatform.IsDebugBuild) && XAdsConsent.ShowAds.Value;
		}
	}
}
