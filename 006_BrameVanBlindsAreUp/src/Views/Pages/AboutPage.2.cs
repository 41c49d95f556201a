/*
 * Builds the About page as one vertically scrolling linear layout held in _pageLayout, which every
 * section appends to, so the order of the section calls is the order on screen. The constructor
 * adds only the logo and app-info header followed by a loading message.
 * OnFirstAppearanceBackgroundThread later passes the support, privacy, credits and error-log
 * section builders to AddSection and then closes the page with AddEndOfPage. The privacy section
 * subscribes to App.ShowAds so its consent button shows or hides as that setting changes.
 */
using System;
using System.Linq;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Controls;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class AboutPage : BaseNavPage
    {
        public AboutPage(XPagesViewModel controlsViewModel) : base("AboutNavPage", controlsViewModel)
        {
            Title = "About - Blinds Are Up!";

            // Secondary text and buttons use 80% of the page font size. For example, a FontSize of
            // 20 gives 16. It must be set before any section builder reads it.
            _fontSizeSmaller = FontSize * 0.8f;

            // The layout must exist before CreateSection_LogoAppInfoAndButtons runs, because that
            // method adds its table to it.
            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;

            CreateSection_LogoAppInfoAndButtons();

            // Added after the header, so the loading message sits directly below it until the
            // later sections arrive.
            AddLoadingMessage(_pageLayout);

            ContentView = _pageLayout;
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            // The call order here fixes the section order under the header.
            AddSection(_pageLayout, CreateSection_Support);
            AddSection(_pageLayout, CreateSection_Privacy);
            AddSection(_pageLayout, CreateSection_Credits);
            AddSection(_pageLayout, CreateSection_ErrorLog);
            AddEndOfPage(_pageLayout);
        }

        void CreateSection_LogoAppInfoAndButtons()
        {
            var logo = App.AppIcon;
            // The icon is expected to be a 512x512 square. It is scaled down below, so only its
            // squareness matters for the layout.
            XLog.AssertEqual(logo.Width, 512, "logo.Width");
            XLog.AssertEqual(logo.Height, 512, "logo.Height");

            // The logo is drawn as a square four times the font's pixel size. For example, a 16 px
            // font gives a 64x64 logo.
            var logoSize = FontSizePixels * 4;

            var imgLogo = new XBitmapView();
            imgLogo.Image = logo;
            imgLogo.OverrideImageSize = new System.Drawing.Size(logoSize, logoSize);

            var appInfoLayout = new XLinearLayoutView();

            var txtAppName = NewTextView(XPlatform.AppLongName, FontSize);
            txtAppName.Font.Bold = true;

            appInfoLayout.Add(txtAppName);
            appInfoLayout.Add(NewTextView($"Version {XPlatform.AppVersion}{App.BetaVersionText}", _fontSizeSmaller));
            appInfoLayout.Add(NewTextView("Developed by Sam Example", _fontSizeSmaller));
            appInfoLayout.Add(NewTextView(XPlatform.AppCopyright, _fontSizeSmaller));

            var btnUpgrades = NewScreenButton(XPageViewType.Upgrades, null, true);
            btnUpgrades.WidthFillParent = false;
            btnUpgrades.Margins = new XThickness(0, 0, 0, 0);

            // Keeps the upgrade button's visibility matched to
            // ControlsViewModel.ShowUpgradeButton.
            Bind(ControlsViewModel, "ShowUpgradeButton", () =>
            {
                btnUpgrades.Visible = ControlsViewModel.ShowUpgradeButton;
            }, true);

            var btnWhatsNew = new XCustomButton(" What's New ", () => RalleDexApp.ShowWhatsNew(true));
            btnWhatsNew.Margins = new XThickness(18, 0, 0, 0);

            // Row 0 holds the logo and app info between two empty outer columns. Row 1 is a blank
            // spacer, and row 2 places the two buttons under the logo and info columns.
            var centerLayout = new XTableLayoutView();

            centerLayout.WidthFillParent = true;

            centerLayout.SetCellView(0, 0, null);
            centerLayout.SetCellView(0, 1, imgLogo);
            centerLayout.SetCellView(0, 2, appInfoLayout);
            centerLayout.SetCellView(0, 3, null);

            centerLayout.SetCellView(1, 1, new XTextView(""));
            centerLayout.SetCellView(2, 1, btnUpgrades);
            centerLayout.SetCellView(2, 2, btnWhatsNew);

            // The outer spacer columns get the same width value so they balance each other. The
            // logo is right-aligned and the text left-aligned, so the two meet between the middle
            // columns.
            centerLayout.SetColumnWidths(1, -1, -1, 1);
            centerLayout.Margins = new XThickness(9, 18, 9, 18);

            centerLayout.SetCellAlignment(imgLogo, XContentAlignment.MiddleRight);
            centerLayout.SetCellAlignment(appInfoLayout, XContentAlignment.MiddleLeft);
            centerLayout.SetCellAlignment(btnUpgrades, XContentAlignment.MiddleRight);
            centerLayout.SetCellAlignment(btnWhatsNew, XContentAlignment.MiddleLeft);

            _pageLayout.Add(centerLayout);
        }

        void CreateSection_Support()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Support"));
            _pageLayout.Add(Theme2.Text("Visit the Blinds Are Up! website:"));
            _pageLayout.Add(Theme2.LinkLabel("Guide - Getting Started", "http://poker-clock.example/poker-timer-getting-started/", 18));
            _pageLayout.Add(Theme2.LinkLabel("FAQ - Common questions, hints and tips", "http://poker-clock.example/faq/", 18));
            _pageLayout.Add(Theme2.LinkLabel("Contact - Get in touch with the developer", "http://poker-clock.example/contact/", 18));
        }

        void CreateSection_Privacy()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Privacy"));

            // The field must be assigned before the subscription and the first
            // UpdateAdsConsentButton call, since that method dereferences it.
            _btnAdsConsent = new XCustomButton("Privacy and Data Protection", () => RalleDexAdsConsentForm.ShowConsentForm(true, null));
            _btnAdsConsent.Margins = new XThickness(Theme2.ButtonIndent);
            _btnAdsConsent.FontSize = _fontSizeSmaller;
            App.ShowAds.Changed += UpdateAdsConsentButton;
            // Applies the current state immediately; the Changed subscription above only covers
            // later changes.
            UpdateAdsConsentButton();

            var txtPrivacyPolicy = Theme2.LinkLabel("Privacy Policy on poker-clock.example", "http://poker-clock.example/privacy-policy/", 18);

            _pageLayout.Add(_btnAdsConsent);
            _pageLayout.Add(txtPrivacyPolicy);
        }

        void CreateSection_Credits()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Credits"));
            _pageLayout.Add(Theme2.Text("Tannoy and Marimba sounds from ZapSplat.com."));
        }

        void CreateSection_ErrorLog()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Session Error Info"));

            var btnErrorLog = new XCustomButton("Show Error Log", ShowErrorLog);
            btnErrorLog.Margins = new XThickness(Theme2.ButtonIndent, 9, 9, 0);
            btnErrorLog.FontSize = _fontSizeSmaller;

            _pageLayout.Add(btnErrorLog);
        }

        /// <summary>
        /// Builds a single-line, unpadded text view. The 18-unit left margin keeps the text clear
        /// of the logo column.
        /// </summary>
        XTextView NewTextView(string text, float fontSize)
        {
            var txtView = new XTextView(text);
            txtView.WordWrap = false;
            txtView.FontSize = fontSize;
            txtView.PaddingAll = 0;
            txtView.Margins = new XThickness(18, 0, 0, 0);
            return txtView;
        }

        void ShowErrorLog()
        {
            var msgBox = new XMessageBox();
            msgBox.Caption = "Error Log";

            // When XLog.RecentErrors is null or empty, a fixed message is shown instead of a blank
            // box.
            if (string.IsNullOrEmpty(XLog.RecentErrors))
            {
                msgBox.Text = "No errors!";
            }
            else
            {
                msgBox.Text = XLog.RecentErrors;
            }

            msgBox.Buttons = XMessageBoxButtons.None;
            msgBox.Show();
        }

        /// <summary>
        /// The button is visible only when ads are on and the app is running on Android or as a
        /// debug build. A release build on another platform hides it even when ShowAds is true.
        /// </summary>
        void UpdateAdsConsentButton()
        {
            _btnAdsConsent.Visible = (XPlatform.IsAndroid || XPlatform.IsDebugBuild) && App.ShowAds.Value;
        }
    }
}
