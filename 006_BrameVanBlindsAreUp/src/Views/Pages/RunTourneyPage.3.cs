/*
 * Builds the run-tournament screen. The constructor shows an "Initialising..." placeholder and
 * binds the view model's ShowUpgradeButton flag to UpdateUpgradeButton. On first appearance the
 * content is replaced, on the UI thread, with a three-row table: player controls, timer controls
 * and a bottom button bar. The bar is filled column by column with help, optional players,
 * money-and-prizes, optional connection-mode and upgrade buttons, separated by empty spacer cells;
 * the optional ones depend on App feature flags. Several buttons keep their image, text or
 * visibility in step with model properties through Bind calls, and their click handlers read the
 * same properties at click time to choose a destination page.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Cache;
using XLib.Configuration;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Pages.RunTourney;

namespace BrameVan.BlindsAreUp.Views.Pages {
  /// <summary>
  /// Main Page - Run Tourney
  /// </summary>
  public partial class RunTourneyPage : BaseNavPage {

    public RunTourneyPage (XPagesViewModel controlsViewModel)
    : base("HomeNavPage", controlsViewModel) {

      // Cached so that the upgrade binding and the upgrade button's click handler read the same
      // view model.
      _runTourneyViewModel = controlsViewModel.RunTourneyViewModel;

      this.Title = "Run Tournament";
      this.ContentView = Theme2.CenterText("Initialising...");

      // UpdateUpgradeButton returns early until Create_Buttons has created _btnNoAds, so a change
      // notified before the first appearance has no effect; Create_Buttons applies the current
      // state itself once the button exists.
      Bind(_runTourneyViewModel, "ShowUpgradeButton", UpdateUpgradeButton, false);
    }

    public override void OnAppearing () {
      base.OnAppearing();
      this.RequiresLayout();
    }

    protected override void OnFirstAppearanceBackgroundThread () {
      // The whole view tree is built inside RunOnUIThread, between SuspendLayout and ResumeLayout,
      // and replaces the placeholder text in a single assignment.
      RunOnUIThread(() => {
        SuspendLayout();
        ContentView = Create_MainControlsView();
        ResumeLayout();
      });
    }

    //-------------------------------------------------------------------------
    #region Init

    private XView Create_MainControlsView () {
      XTableLayoutView mainTable = new XTableLayoutView() { };

      // Rows 0 and 1 centre their panels in their cells, while row 2 places the button bar at the
      // bottom of its cell.
      mainTable.SetCellView(0, 0, Create_PlayersControls(), XContentAlignment.MiddleCenter);
      mainTable.SetCellView(1, 0, Create_TimerControls(), XContentAlignment.MiddleCenter);
      mainTable.SetCellView(2, 0, Create_Buttons(), XContentAlignment.BottomCenter);

      mainTable.SetRowHeights(-1, -1, -1);

      return mainTable;
    }

    private XView Create_PlayersControls () {
      // Kept in a field, unlike the timer view, which is returned without being stored.
      _playerControlPanel = new Views.Pages.RunTourney.PlayerControlPanel(ControlsViewModel);
      return _playerControlPanel;
    }

    private XView Create_TimerControls () {
      return new Views.Pages.RunTourney.TimerControlsView(ControlsViewModel);
    }

    #endregion

    #region Buttons

    private XView Create_Buttons () {
      // Uses navigation type None with no text; its click handler opens the help dialog directly
      // instead of navigating.
      _btnHelp = this.NewScreenButtonSlim(XPageViewType.None, "", false);
      _btnHelp.Image = XBitmap.FromResource(GetType().Assembly, "ic_help_outline_black_36dp.png");
      _btnHelp.ImagePadding = new XThickness(5);
      _btnHelp.PaddingAll = 0;
      _btnHelp.Margins = new XThickness(2, 0, 0, 0);
      _btnHelp.Click += (s, e) => { BrameVan.BlindsAreUp.Views.Help.MainHelpDialog.ShowHelpDialog(); };

      _btnNoAds = this.NewScreenButtonSlim(XPageViewType.Upgrades, "", false);
      _btnNoAds.ImagePadding = new XThickness(5);
      _btnNoAds.PaddingAll = 0;
      _btnNoAds.MarginsAll = 0;
      // The destination is chosen when clicked: Upgrades while ShowUpgradeButton is true,
      // otherwise UpgradesPrice.
      _btnNoAds.Click += (s, e) => { ControlsViewModel.NavigateTo(_runTourneyViewModel.ShowUpgradeButton ? XPageViewType.Upgrades : XPageViewType.UpgradesPrice, true); };

      // Applies the current ShowUpgradeButton state now that _btnNoAds exists, since earlier
      // notifications were ignored.
      UpdateUpgradeButton();

      XTableLayoutView mainTable = new XTableLayoutView() {
        WidthFillParent = true, Margins = new XThickness(0, 2, 0, 2)
      };
      // col is incremented after each cell, so a skipped optional button shifts every later column
      // left. With both features on: help 0, spacer 1, players 2, money 3, spacer 4, connection 5,
      // upgrade 6. With both off: help 0, spacer 1, money 2, spacer 3, upgrade 4.
      int col = 0;
      mainTable.SetColumnWidth(col, -1);
      mainTable.SetCellView(0, col++, _btnHelp);
      mainTable.SetColumnWidth(col, -2);
      // Cells holding null act as spacers and use a different column width value from the button
      // columns.
      mainTable.SetCellView(0, col++, null);

      // CreatePlayersButton checks the same flag and returns null when it is off, but that null is
      // never placed here because of this guard.
      if (App.EnablePlayersFeature) {
        mainTable.SetColumnWidth(col, -1);
        mainTable.SetCellView(0, col++, CreatePlayersButton());
      }

      mainTable.SetColumnWidth(col, -1);
      mainTable.SetCellView(0, col++, CreateMoneyAndPrizesButton());
      mainTable.SetColumnWidth(col, -2);
      mainTable.SetCellView(0, col++, null);

      if (App.EnableWebServerFeature) {
        mainTable.SetColumnWidth(col, -1);
        mainTable.SetCellView(0, col++, CreateConnectionModeButton());
      }

      mainTable.SetColumnWidth(col, -1);
      mainTable.SetCellView(0, col++, _btnNoAds);

      return mainTable;
    }
    private void UpdateUpgradeButton () {
      if (_btnNoAds == null)
        return;
      SuspendLayout();
      // True gives the no-ads icon with a gradient and the default border; false gives the app
      // icon with no gradient and a border matching the page background.
      if (_runTourneyViewModel.ShowUpgradeButton) {
        _btnNoAds.Image = App.NoAdsIcon;
        _btnNoAds.GradientButton = true;
        _btnNoAds.ButtonBorderColor = XCustomButtonContainer.DefaultButtonBorderColor;
      } else {
        _btnNoAds.Image = App.AppIcon;
        _btnNoAds.GradientButton = false;
        _btnNoAds.ButtonBorderColor = BackColor;
      }
      ResumeLayout();
    }

    private XCustomButton2 CreateMoneyAndPrizesButton () {
      // With the players feature off, the button gets null text; with it on, it gets a two-line
      // label and its image padding's right side is set to zero.
      if (!App.EnablePlayersFeature) {
        var button = this.NewScreenButtonSlim(XPageViewType.MoneyAndPrizes, null, true);
        button.Padding = new XThickness(0, 0, 3, 0);
        return button;
      }

      var btnMoneyAndPrizes = this.NewScreenButtonSlim(XPageViewType.MoneyAndPrizes, "Money\n& Prizes", true);
      btnMoneyAndPrizes.Padding = new XThickness(0, 0, 3, 0);

      btnMoneyAndPrizes.ImagePadding = btnMoneyAndPrizes.ImagePadding.WithRightSetTo(0);

      return btnMoneyAndPrizes;
    }

    private XCustomButton2 CreatePlayersButton () {
      if (!App.EnablePlayersFeature)
        return null;

      var btnPlayers = this.NewScreenButtonSlim(XPageViewType.None, "Tourney\nPlayers", true);
      // Swaps the image and label between the tracked-players and player-numbers variants whenever
      // UsePlayerTrackingWithDatabase changes. The text set at creation matches the true branch.
      Bind(BlindsModel, "UsePlayerTrackingWithDatabase", () => {
        if (BlindsModel.UsePlayerTrackingWithDatabase) {
          btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayersInTourney.png");
          btnPlayers.Text = "Tourney\nPlayers";
        } else {
          btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayerNumbers.png");
          btnPlayers.Text = "Player\nNumbers";
        }
      }, true);
      // Reads the flag at click time, so the destination matches the variant currently shown.
      btnPlayers.Click += (s, e) => {
        if (BlindsModel.UsePlayerTrackingWithDatabase)
          ControlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, true);
        else
          ControlsViewModel.NavigateTo(XPageViewType.TourneyNumbersPage, true);
      };

      return btnPlayers;
    }

    private XCustomButton2 CreateConnectionModeButton () {
      if (!App.EnableWebServerFeature)
        return null;

      var btnConnectionMode = this.NewScreenButtonSlim(XPageViewType.None, "", false);
      // Hidden until one of the three connection states holds.
      btnConnectionMode.Visible = false;
      btnConnectionMode.ImagePadding = new XThickness(5);
      btnConnectionMode.PaddingAll = 0;
      btnConnectionMode.MarginsAll = 0;
      btnConnectionMode.GradientButton = false;
      btnConnectionMode.ButtonBorderColor = BackColor;

      btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "TourneyServer.png");

      btnConnectionMode.Click += (sender, e) => {
        // Checked in priority order: a running server wins over remote control, which wins over
        // remote display. If none holds, the click does nothing, and the button is hidden in that
        // case anyway.
        if (BlindsModel.IsServerRunning)
          ControlsViewModel.NavigateTo(XPageViewType.TourneyServer, true);
        else if (BlindsModel.IsConnectedAsRemoteControl)
          ControlsViewModel.NavigateTo(XPageViewType.RemoteControl, true);
        else if (BlindsModel.IsConnectedAsRemoteDisplay)
          ControlsViewModel.NavigateTo(XPageViewType.RemoteDisplay, true);
      };
      // Uses the same priority order as the click handler, so the image shown and the page opened
      // always agree.
      Action updateImage = () => {
        if (BlindsModel.IsServerRunning) {
          btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "TourneyServer.png");
          btnConnectionMode.Visible = true;
        } else if (BlindsModel.IsConnectedAsRemoteControl) {
          btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "RemoteControl.png");
          btnConnectionMode.Visible = true;
        } else if (BlindsModel.IsConnectedAsRemoteDisplay) {
          btnConnectionMode.Image = XBitmap.FromResource(GetType().Assembly, "RemoteDisplay.png");
          btnConnectionMode.Visible = true;
        } else {
          btnConnectionMode.Visible = false;
        }
      };

      // Bound to each of the three properties because a change in any one can switch which branch
      // applies.
      BlindsModel.Bind("IsServerRunning", updateImage, true);
      BlindsModel.Bind("IsConnectedAsRemoteControl", updateImage, true);
      BlindsModel.Bind("IsConnectedAsRemoteDisplay", updateImage, true);

      return btnConnectionMode;
    }

    #endregion

  }
}
