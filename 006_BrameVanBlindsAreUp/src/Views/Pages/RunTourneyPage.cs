/*
 * Runs the tournament's main screen. The constructor shows an "Initialising..." placeholder, and
 * the real controls are built on first appearance inside RunOnUIThread. These controls are three
 * rows: player controls, timer controls and a button row. The title follows the number of players
 * remaining. One corner button shows a casting, upgrade or app icon and navigates to a matching
 * page. When the web server feature is enabled, a further button reflects the server and
 * remote-connection state.
 */
using System;


using XLib;
using XLib.Views;
using XLib.Drawing;


using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel;
using BrameVan.BlindsAreUp.Views.Pages.RunTourney.Controls;
using BrameVan.BlindsAreUp.Features.Seating.Views;



namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class RunTourneyPage : BaseNavPage
    {
        private TourneyControlPanel _tourneyControlPanel;

        private GameStatusModel  _gameStatus;

        private XCustomButton2 _btnHelp;
        private XCustomButton2 _btnNoAds;

        /// <summary>
        /// Stays null until the first appearance builds the panel.
        /// </summary>
        public TourneyControlPanel TourneyControlPanel { get => _tourneyControlPanel; }


        public RunTourneyPage(XPageViewType viewType, XPagesViewModel controlsViewModel) : base(viewType, controlsViewModel)
        {
            _runTourneyPageModel = controlsViewModel.RunTourneyPageModel;
            _gameStatus          = controlsViewModel.BlindsModel.GameStatus;

            Title = "Run Tournament";
            // This placeholder is replaced in OnFirstAppearanceBackgroundThread.
            ContentView = Theme2.CenterText("Initialising...");

            // UpdateUpgradeButton returns early while _btnNoAds is still null, that is, before
            // Create_Buttons has run.
            Bind(_runTourneyPageModel, nameof(_runTourneyPageModel.ShowUpgradeButton), () => UpdateUpgradeButton());
            // Runs now, so the title shows the current count from the start.
            BindAndRunNow(_gameStatus, nameof(_gameStatus.PlayersRemaining), OnPlayersRemainingChanged);
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            // The views are created inside RunOnUIThread rather than directly in this hook.
            RunOnUIThread(() => {
                
                SuspendLayout();

                ContentView = Create_MainControlsView();

                ResumeLayout(); 

            });
        }

        private XView Create_MainControlsView()
        {
            var layout = new XTableLayoutView();

            // Row 0 holds the player controls, row 1 the timer and row 2 the buttons, aligned to
            // the bottom.
            layout.SetCellView(0, 0, Create_PlayersControls(), XContentAlignment.MiddleCenter);

            layout.SetCellView(1, 0, Create_TimerControls(), XContentAlignment.MiddleCenter);

            layout.SetCellView(2, 0, Create_Buttons(), XContentAlignment.BottomCenter);

            layout.SetRowHeights(-1, -1, -1);

            return layout;
        }

        private XView Create_PlayersControls()
        {
            _tourneyControlPanel = new TourneyControlPanel(ControlsViewModel);
            return  _tourneyControlPanel;
        }


        private XView Create_TimerControls()
        {
            return new TimerControlsView(ControlsViewModel);
        }


        private XView Create_Buttons()
        {
           
            // With XPageViewType.None, this button's action comes only from the Click handler
            // below.
            _btnHelp = NewScreenButtonSlim(XPageViewType.None, "");
            _btnHelp.Image = XBitmap.FromResource(GetType().Assembly, "ic_help_outline_black_36dp.png");
            _btnHelp.ImagePadding = new XThickness(5);
            _btnHelp.PaddingAll = 0;
            _btnHelp.Margins = new XThickness(2, 0, 0, 0);

            _btnHelp.Click += (s, e) => {
                ControlsViewModel.ShowMainHelpDialog();
            };


            _btnNoAds = NewScreenButtonSlim(XPageViewType.Upgrades , "");
            _btnNoAds.ImagePadding = new XThickness(5);
            _btnNoAds.PaddingAll = 0;
            _btnNoAds.MarginsAll = 0;

            _btnNoAds.Click += (s, e) => {
                OnUpgradesButtonClicked();
            };

            // Reruns when the casting connection changes, because casting decides which icon the
            // corner button shows.
            BindAndRunNow(ControlsViewModel.CastBlindsDisplay, nameof(Tools.Casting.CastBlindsDisplay.IsConnected), UpdateUpgradeButton);

            // These are declared before the local function so it can capture them; they are
            // assigned further down.
            var btnQuickSetup = default(XView);
            var btnSeating    = default(XView);

            var playerTrackingButton = default(XCustomButton2);
            var moneyAndPrizesButton = default(XCustomButton2);


            // The asserts cover a call made before btnQuickSetup or btnSeating has been assigned.
            void UpdatePageMainShowSeating()
            {
                SuspendLayout();

                bool showSeating = _runTourneyPageModel.ShowSeatingButton;
                // Seating wins over quick setup: if both flags are true, only seating shows, and
                // if neither is true, both are hidden.
                bool showQuickSetup = (!showSeating) && _runTourneyPageModel.ShowQuickSetupButton;


                if (XLog.AssertNotNull(btnQuickSetup, nameof(btnQuickSetup), nameof(Create_Buttons))) btnQuickSetup.Visible = showQuickSetup;

                if (XLog.AssertNotNull(btnSeating, nameof(btnSeating), nameof(Create_Buttons))) btnSeating.Visible = showSeating;


                ResumeLayout();
            }


            var layout = new XTableLayoutView();
            layout.WidthFillParent = true;
            layout.Margins = new XThickness(0, 2, 0, 2);

            // col is increased after each cell, so the buttons fill columns left to right; the
            // cells given null views serve as spacers.
            int col = 0;
            layout.SetColumnWidth(col, -1);
            layout.SetCellView(0, col++, _btnHelp);

            layout.SetColumnWidth(col, -2);
            layout.SetCellView(0, col++, null);


            btnQuickSetup = NewQuickSetupButton();
            layout.SetColumnWidth(col, -1);
            layout.SetCellView(0, col++, btnQuickSetup);


            btnSeating = new RunSeatingButton(ControlsViewModel, addClickHandler: true);

            layout.SetColumnWidth(col, -1);
            layout.SetCellView(0, col++, btnSeating);

            playerTrackingButton = NewPlayerTrackingButton(true);
            layout.SetColumnWidth(col, -1);
            layout.SetCellView(0, col++, playerTrackingButton);

            moneyAndPrizesButton = CreateMoneyAndPrizesButton();
            layout.SetColumnWidth(col, -1);
            layout.SetCellView(0, col++, moneyAndPrizesButton);

            layout.SetColumnWidth(col, -2);
            layout.SetCellView(0, col++, null);

            // With the web server feature on, the connection button takes a column, and _btnNoAds
            // moves one column to the right.
            if ( AppConfig.EnableWebServerFeature )
            {
                layout.SetColumnWidth(col, -1);
                layout.SetCellView(0, col++, CreateConnectionModeButton());
            }

            layout.SetColumnWidth(col, -1);
            layout.SetCellView(0, col++, _btnNoAds);


            Bind(_runTourneyPageModel, nameof(_runTourneyPageModel.ShowSeatingButton), UpdatePageMainShowSeating);
            Bind(_runTourneyPageModel, nameof(_runTourneyPageModel.ShowQuickSetupButton), UpdatePageMainShowSeating);

            // Sets the initial visibility directly; the two bindings above react to later changes.
            UpdatePageMainShowSeating();

            return layout;
        }

        /// <summary>
        /// Title changes are marshalled to the UI thread because this handler is driven by a
        /// game-status binding.
        /// </summary>
        private async void OnPlayersRemainingChanged()
        {
           await RunOnUIThreadAsync( () =>
            {
                long remaining = _gameStatus.PlayersRemaining;

                // For example, 0 gives the plain title, 1 gives "1 Player", and 1234 gives "1,234
                // Players" through the N0 format (the separator depends on culture).
                if (remaining <= 0)
                {
                    Title = "Run Tournament";
                }
                else
                if (remaining == 1)
                {
                    Title = $"Run Tournament - 1 Player";
                }
                else
                {
                    Title = $"Run Tournament - {remaining:N0} Players";
                }
            });
        }


        /// <summary>
        /// Priority is casting, then upgrade, then the app icon; OnUpgradesButtonClicked uses the
        /// same order to pick a destination.
        /// </summary>
        private void UpdateUpgradeButton()
        {
            if (_btnNoAds == null) return;

            SuspendLayout();

            if (ControlsViewModel.CastBlindsDisplay.IsConnected)
            {
                _btnNoAds.Image = AppConfig.CastingIcon;
                _btnNoAds.GradientButton = true;
                _btnNoAds.ButtonBorderColor = XCustomButtonContainer.DefaultButtonBorderColor;
            }
            else
            if (_runTourneyPageModel.ShowUpgradeButton)
            {
                _btnNoAds.Image = AppConfig.NoAdsIcon;
                _btnNoAds.GradientButton = true;
                _btnNoAds.ButtonBorderColor = XCustomButtonContainer.DefaultButtonBorderColor;
            }
            else
            {
                _btnNoAds.Image = AppConfig.AppIcon;
                _btnNoAds.GradientButton = false;
                // Using the page background as the border colour makes the plain app-icon button
                // show no visible border.
                _btnNoAds.ButtonBorderColor = BackColor;
            }

            ResumeLayout();
        }

        private void OnUpgradesButtonClicked()
        {
            XPageViewType viewType;

            if (ControlsViewModel.CastBlindsDisplay.IsConnected)
            {
                viewType = XPageViewType.CastBlindsDisplay;
            }
            else
            if (_runTourneyPageModel.ShowUpgradeButton)
            {
                viewType = XPageViewType.Upgrades;
            }
            else
            {
                viewType = XPageViewType.Tools;
            }

            ControlsViewModel.NavigateTo(viewType);
        }


        private XCustomButton2 CreateMoneyAndPrizesButton()
        {
            var btn = NewScreenButtonSlim(XPageViewType.MoneyAndPrizes, "Money\n& Prizes", true);

            btn.Padding = new XThickness(0,0,3,0);
            // Only the right image padding is set to zero; the other sides keep their values.
            btn.ImagePadding = btn.ImagePadding.WithRightSetTo(0);
            btn.SetImageTextSizeRatios(20, 40);

            return btn;
        }



        private XCustomButton2 CreateConnectionModeButton()
        {
            if (!AppConfig.EnableWebServerFeature)
            {
                return null;
            }

            var btnConnectionMode = NewScreenButtonSlim(XPageViewType.None, "");
            // Starts hidden until one of the connection modes below applies.
            btnConnectionMode.Visible = false;

            btnConnectionMode.ImagePadding = new XThickness(5);
            btnConnectionMode.PaddingAll = 0;
            btnConnectionMode.MarginsAll = 0;
            btnConnectionMode.GradientButton = false;
            btnConnectionMode.ButtonBorderColor = BackColor;
            btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "TourneyServer.png");


            // Priority is server, then remote control, then remote display; with none of them
            // active, the button is hidden.
            void UpdateButton()
            {

                // The server, remote-control and remote-display modes always show the icon.
                if (BlindsModel.IsServerRunning)
                {
                    btnConnectionMode.Image = XBitmap.FromResource( GetType().Assembly, "TourneyServer.png");
                    btnConnectionMode.Visible = true;
                }
                else
                if (BlindsModel.IsConnectedAsRemoteControl)
                {
                    btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "RemoteControl.png");
                    btnConnectionMode.Visible = true;
                }
                else
                if (BlindsModel.IsConnectedAsRemoteDisplay)
                {
                    btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "RemoteDisplay.png");
                    btnConnectionMode.Visible = true;
                }
                else
                {
                    btnConnectionMode.Visible = false;
                }
            }


            // Uses the same priority as UpdateButton; when no mode is active the click does
            // nothing, and the button is hidden anyway.
            btnConnectionMode.Click += (object sender, XViewUIEventArgs e) =>
            {
                if (BlindsModel.IsServerRunning)
                {
                    ControlsViewModel.NavigateTo(XPageViewType.TourneyServer);
                    return;
                }


                if (BlindsModel.IsConnectedAsRemoteControl)
                {
                    ControlsViewModel.NavigateTo(XPageViewType.RemoteControl);
                    return;
                }

                if (BlindsModel.IsConnectedAsRemoteDisplay)
                {
                    ControlsViewModel.NavigateTo(XPageViewType.RemoteDisplay);
                    return;
                }
            };

            // Each of the three properties reruns UpdateButton, and the immediate run sets the
            // initial image and visibility.
            BlindsModel.BindAndRunNow(nameof(BlindsModel.IsServerRunning), UpdateButton);
            BlindsModel.BindAndRunNow(nameof(BlindsModel.IsConnectedAsRemoteControl), UpdateButton);
            BlindsModel.BindAndRunNow(nameof(BlindsModel.IsConnectedAsRemoteDisplay), UpdateButton);

            return btnConnectionMode;
        }
    }
}
