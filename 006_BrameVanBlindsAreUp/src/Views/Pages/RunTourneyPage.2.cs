using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.RunTourney.Controls;
using XLib;
using XLib.Diagnostics;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class RunTourneyPage : BaseNavPage
    {
        #region Ctor
        public RunTourneyPage(XPagesViewModel controlsViewModel) : base("HomeNavPage", controlsViewModel)
        {
            _runTourneyPageModel = controlsViewModel.RunTourneyPageModel;
            Title = "Run Tournament";

            ContentView = Theme2.CenterText("Initialising...");

            // This binding does not fire at once; UpdateUpgradeButton returns early until
            // _btnNoAds exists, and Create_Buttons calls it directly after creating the button.
            Bind(_runTourneyPageModel, nameof(_runTourneyPageModel.ShowUpgradeButton), UpdateUpgradeButton);
        } // <Ctor>


        #endregion

        #region Overrides 

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Asks for a fresh layout each time the page is shown, not only the first time.
            RequiresLayout();
        } // OnAppearing

        protected override void OnFirstAppearanceBackgroundThread()
        {
            // The real controls are built on the UI thread; until then the page shows the
            // "Initialising..." text set in the constructor.
            XObject.RunOnUIThread(() =>
            {
                SuspendLayout();
                this.ContentView = Create_MainControlsView();
                ResumeLayout();
            });
        } // OnFirstAppearanceBackgroundThread

        #endregion

        private XView Create_MainControlsView()
        {
            var root = new XTableLayoutView();
            root.SetCellView(0, 0, Create_PlayersControls(),
                XContentAlignment.MiddleCenter);
            root.SetCellView(1, 0, Create_TimerControls(), XContentAlignment.MiddleCenter);
            root.SetCellView(2, 0, Create_Buttons(), XContentAlignment.BottomCenter);

            // All three rows take the same -1 sizing value as the button columns.
            root.SetRowHeights(-1, -1, -1);
            return root;
        } // Create_MainControlsView



        #region Tourney Panel

        private XView Create_PlayersControls()
        {
            _tourneyControlPanel = new TourneyControlPanel(ControlsViewModel);
            return _tourneyControlPanel;
        } // Create_PlayersControls

        #endregion

        #region Timer Controls

        private XView Create_TimerControls()
        {
            return new TimerControlsView(ControlsViewModel);
        } // Create_TimerControls

        #endregion

        #region Buttons

        private XView Create_Buttons()
        {
            // HELP
            _btnHelp = NewScreenButtonSlim(XPageViewType.None, "", false);
            _btnHelp.Image = XBitmap.FromResource(GetType().Assembly, "ic_help_outline_black_36dp.png");
            _btnHelp.ImagePadding = new XThickness(5);
            _btnHelp.PaddingAll = 0;
            _btnHelp.Margins = new XThickness(2, 0, 0, 0);
            _btnHelp.Click += (s, e) =>
            {
                ControlsViewModel.ShowMainHelpDialog();
            };

            // NO ADS
            _btnNoAds = NewScreenButtonSlim(XPageViewType.Upgrades, "", false);
            _btnNoAds.ImagePadding = new XThickness(5);
            _btnNoAds.PaddingAll = 0;
            _btnNoAds.MarginsAll = 0;
            _btnNoAds.Click += (s, e) =>
            {
                // While an upgrade is offered the button opens Upgrades; otherwise it opens
                // UpgradeInfo.
                ControlsViewModel.NavigateTo(
                    _runTourneyPageModel.ShowUpgradeButton ? XPageViewType.Upgrades : XPageViewType.UpgradeInfo, true);
            };
            UpdateUpgradeButton();

            // QUICK SETUP
            XCustomButton2 btnQuickSetup = null;

            // PLAYERS
            XCustomButton2 btnPlayers = null;

            // MONEY/PAYOUT/PRIZES
            XCustomButton2 btnMoneyAndPrizes = null;

            var panel = new XTableLayoutView();
            panel.WidthFillParent = true;
            panel.Margins = new XThickness(0, 2, 0, 2);

            // n is the next column index, so columns come out in the order they are added. The -2
            // columns hold no view and take the spacing value to separate the button groups.
            int n = 0;
            panel.SetColumnWidth(n, -1); panel.SetCellView(0, n++, _btnHelp);
            panel.SetColumnWidth(n, -2); panel.SetCellView(0, n++, null);
            btnQuickSetup = NewQuickSetupButton();
            panel.SetColumnWidth(n, -1); panel.SetCellView(0, n++, btnQuickSetup);
            btnPlayers = CreatePlayersButton();
            panel.SetColumnWidth(n, -1); panel.SetCellView(0, n++, btnPlayers);
            btnMoneyAndPrizes = CreateMoneyAndPrizesButton();
            panel.SetColumnWidth(n, -1); panel.SetCellView(0, n++, btnMoneyAndPrizes);
            panel.SetColumnWidth(n, -2); panel.SetCellView(0, n++, null);

            // When the web server feature is on, the connection button takes one more column
            // before the upgrade button. When it is off, that column is never added and the
            // upgrade button moves left.
            if (AppConfig.EnableWebServerFeature)
            {
                panel.SetColumnWidth(n, -1);
                panel.SetCellView(0, n++, CreateConnectionModeButton());
            } // if..

            panel.SetColumnWidth(n, -1);
            panel.SetCellView(0, n++, _btnNoAds);

            // No final true here, so the visibility below is set by hand once, and the binding
            // keeps it in step after that.
            Bind(_runTourneyPageModel, nameof(_runTourneyPageModel.ShowQuickSetupButton), () =>
            {
                if (btnQuickSetup != null)
                    btnQuickSetup.Visible =
                        _runTourneyPageModel.ShowQuickSetupButton;
            });

            if (btnQuickSetup != null)
                btnQuickSetup.Visible = _runTourneyPageModel.ShowQuickSetupButton;



            return panel;
        } // Create_Buttons

        private void UpdateUpgradeButton()
        {
            // Also called from the constructor's binding, which can fire before Create_Buttons has
            // made the button.
            if (_btnNoAds == null) return;
            SuspendLayout();
            if (_runTourneyPageModel.ShowUpgradeButton)
            {
                _btnNoAds.Image = AppConfig.NoAdsIcon;
                _btnNoAds.GradientButton = true;
                _btnNoAds.ButtonBorderColor = XCustomButtonContainer.DefaultButtonBorderColor;
            } // if..
            else
            {
                _btnNoAds.Image = AppConfig.AppIcon;
                _btnNoAds.GradientButton = false;
                // Without an upgrade offer the border takes the page background colour, so it
                // blends in and the button shows only the app icon.
                _btnNoAds.ButtonBorderColor = base.BackColor;
            } // else..
            ResumeLayout();
        } // UpdateUpgradeButton

        #endregion

        #region Players Button

        private XCustomButton2 CreatePlayersButton()
        {
            var btnPlayers = NewScreenButtonSlim(
                XPageViewType.None, "Tourney\nPlayers", true);
            btnPlayers.ImagePadding = btnPlayers.ImagePadding.WithLeftSetTo(3).WithRightSetTo(3);
            btnPlayers.SetImageTextSizeRatios(30, 40); 

            // The final true sets the image and label at once; they then follow the tracking mode.
            // With the database the button says "Tourney Players", otherwise "Tourney Status".
            Bind(BlindsModel, nameof(BlindsModel.PlayerTrackingMode), () =>
            {
                if (BlindsModel.PlayerTrackingUsesDatabase)
                {
                    btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayersInTourney.png");
                    btnPlayers.Text = "Tourney\nPlayers";
                } // if..
                else
                {
                    btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayerNumbers.png");
                    btnPlayers.Text = "Tourney\nStatus";
                } // else..

            }, true);

            btnPlayers.Click += (object s, XViewUIEventArgs e) =>
            {
                OnPlayersButtonClicked();
            };

            return btnPlayers;
        } // CreatePlayersButton

        public void OnPlayersButtonClicked()
        {
            // Public and wrapped in RunOnUIThread, so callers off the UI thread can use it too.
            XObject.RunOnUIThread(() => 
            {
                if (BlindsModel.PlayerTrackingUsesDatabase)
                {
                    // The players page is told to configure itself before navigation, and only in
                    // database mode.
                    ControlsViewModel.TourneyPlayersPageModel.NeedConfigureForAllActions();
                    ControlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, true);
                } // if..
                else
                {
                    ControlsViewModel.NavigateTo(XPageViewType.TourneyNumbersPage, true);
                } // else..
            });
        } // OnPlayersButtonClicked
        #endregion

        #region Money, Payouts, Prizes Button

        private XCustomButton2 CreateMoneyAndPrizesButton()
        {
            var btn = NewScreenButtonSlim(XPageViewType.MoneyAndPrizes, "Money\n& Prizes", true);
            btn.Padding = new XThickness(0, 0, 3, 0);  // Shift to left slightly
            btn.ImagePadding = btn.ImagePadding.WithRightSetTo(0);
            btn.SetImageTextSizeRatios(20, 40);
            return btn;
        } // CreateMoneyAndPrizesButton

        #endregion

        #region Connection Mode Button
        private XCustomButton2 CreateConnectionModeButton()
        {
            // Create_Buttons already checks this flag before calling, so the null return is not
            // reached from there.
            if (!AppConfig.EnableWebServerFeature) return null;

            var btnConnectionMode = NewScreenButtonSlim(XPageViewType.None, "", false);
            // Starts hidden; the bindings below show it only while a server or remote connection
            // is active.
            btnConnectionMode.Visible = false;
            btnConnectionMode.ImagePadding = new XThickness(5);
            btnConnectionMode.PaddingAll = 0;
            btnConnectionMode.MarginsAll = 0;
            btnConnectionMode.GradientButton = false;
            btnConnectionMode.ButtonBorderColor = base.BackColor;
            btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "TourneyServer.png");
            btnConnectionMode.Click += (sender, e) =>
            {
                // The first true state wins, in the same order OnUpdateConnection checks them:
                // server, remote control, remote display. With none true, a click does nothing.
                if (BlindsModel.IsServerRunning) ControlsViewModel.NavigateTo(XPageViewType.TourneyServer, true);
                else if (BlindsModel.IsConnectedAsRemoteControl) ControlsViewModel.NavigateTo(XPageViewType.RemoteControl, true);
                else if (BlindsModel.IsConnectedAsRemoteDisplay) ControlsViewModel.NavigateTo(XPageViewType.RemoteDisplay, true);
            };

            void OnUpdateConnection()
            {
                if (BlindsModel.IsServerRunning)
                {
                    // Running as a server
                    btnConnectionMode.Image = XBitmap.FromResource(this.GetType().Assembly, "TourneyServer.png");
                    btnConnectionMode.Visible = true;
                } // if..

                else if (BlindsModel.IsConnectedAsRemoteControl)
                {
                    // Connected as a remote control
                    btnConnectionMode.Image = XBitmap.FromResource(this.GetType().Assembly, "RemoteControl.png");
                    btnConnectionMode.Visible = true;
                } // else if..

                else if (BlindsModel.IsConnectedAsRemoteDisplay)
                {
                    // Connected as a remote display
                    btnConnectionMode.Image = XBitmap.FromResource(this.GetType().Assembly, "RemoteDisplay.png");
                    btnConnectionMode.Visible = true;
                } // else if..
                else
                {
                    // Neither running as a server nor connected as a client: hide the button
                    btnConnectionMode.Visible = false;
                }
            }

            // Each of the three flags re-runs the same handler, so the button stays right
            // whichever flag changes. The true on each runs it at once to set the starting image
            // and visibility.
            BlindsModel.Bind(nameof(BlindsModel.IsServerRunning), OnUpdateConnection, true);
            BlindsModel.Bind(nameof(BlindsModel.IsConnectedAsRemoteControl), OnUpdateConnection, true);
            BlindsModel.Bind(nameof(BlindsModel.IsConnectedAsRemoteDisplay), OnUpdateConnection, true);
            return btnConnectionMode;
        } // CreateConnectionModeButton
        #endregion

        #region Fields

        readonly RunTourneyPageModel _runTourneyPageModel;

        #endregion
    } // class RunTourneyPage
} // namespace
