using System;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Display;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking
{
  public partial class TourneyPlayersPage : XPageBaseView
  {
    /// <summary>
    /// Page for listing tourney player entries and applying the configured add, re-entry or undo
    /// action to the selected players.
    /// </summary>
    public TourneyPlayersPage(XPagesViewModel controlsViewModel) : base("TourneyPlayersPage", controlsViewModel)
    {
      _gameStatus = BlindsModel.GameStatus;
      _tourneyPlayersPageModel = controlsViewModel.TourneyPlayersPageModel;

      _tourneyPlayerViewModel = _tourneyPlayersPageModel.TourneyPlayerViewModel;
      _tourneyPlayerViewModel.GotoLatestEntryRequested += _tourneyPlayerViewModel_GotoLatestEntryRequested;

      Bind(_tourneyPlayersPageModel, X.Name(() => _tourneyPlayersPageModel.PageTitle), () =>
      {
        Title = _tourneyPlayersPageModel.PageTitle;
      });

      _btnDoAction.BindToSource(X.Name(() => _btnDoAction.Enabled), _tourneyPlayersPageModel, X.Name(() => _tourneyPlayersPageModel.ActionButtonEnabled));
      _btnDoAction.BindToSource(X.Name(() => _btnDoAction.Text), _tourneyPlayersPageModel, X.Name(() => _tourneyPlayersPageModel.ActionButtonText));
      _btnDoAction.BindToSource(X.Name(() => _btnDoAction.ForeColor), _tourneyPlayersPageModel, X.Name(() => _tourneyPlayersPageModel.ActionButtonTextColor));

      _playerEntryListView = new PlayerEntryListView(controlsViewModel.BlindsModel.GameStatus);
      _playerEntryListView.Borders = new XLib.Drawing.XThickness(left: 0, top: 0, right: 1, bottom: 0);
      _playerEntryListView.BindToSource(X.Name(() => _playerEntryListView.MultiSelectEnabled), _tourneyPlayersPageModel, X.Name(() => _tourneyPlayersPageModel.MultiSelectEnabled));

      var playerView = new TourneyPlayerView(_tourneyPlayersPageModel.TourneyPlayerViewModel);

      _pageLayout = new XTableLayoutView();

      _pageLayout.SetCellView(0, 0, _playerEntryListView);
      _pageLayout.SetCellView(0, 1, playerView);
      _pageLayout.SetColumnWidths(40, 60);

      // fireImmediately is false so the page model is not updated before the page has appeared and
      // been configured.
      Bind(_playerEntryListView, X.Name(() => _playerEntryListView.SelectedPlayerEntry), () =>
      {
        OnPlayerSelectionChanged();
      }, fireImmediately: false);

      _playerEntryListView.MultiSelectedPlayers.CollectionChanged += (s, e) =>
      {
        OnPlayerSelectionChanged();
      };

      ContentView = _pageLayout;
    }


    protected override void InitButtonBarButtons()
    {
      _btnSelectTrackingMode = ButtonBar.AddImageButton($"Tracking\nMode", "Images.PlayersInTourney.png", () => ControlsViewModel.ShowPlayerTrackingModeDialog());
      _btnSelectTrackingMode.MaxFontSize *= 0.8f;
      _btnSelectTrackingMode.Padding = _btnSelectTrackingMode.Padding.WithLeftSetTo(3).WithRightSetTo(0);
      _btnSelectTrackingMode.Visible = true;
      _btnSelectTrackingMode.GoneWhenNotVisible = true;

      ButtonBar.AddEmptyNarrowSpace();

      _btnDoAction = ButtonBar.AddImageButton($"Add Player\nto Tourney", null, () => OnActionButtonClicked());
      _btnDoAction.Padding = _btnDoAction.Padding.WithLeftSetTo(5).WithRightSetTo(5);
      _btnDoAction.GoneWhenNotVisible = true;
      _btnDoAction.BoldFont = true;

      ButtonBar.AddEmptyNarrowSpace();

      var btnTourneyStatus = ButtonBar.AddImageButton($"Tourney\nStatus", null, () => ControlsViewModel.NavigateTo(XPageViewType.TourneyStatusPage, animate:true));
      btnTourneyStatus.MaxFontSize *= 0.7f;
      btnTourneyStatus.Padding = btnTourneyStatus.Padding.WithLeftSetTo(5).WithRightSetTo(5);

      // A width of -1 is passed for the two text buttons, unlike the action button, which keeps
      // its default width.
      ButtonBar.SetButtonWidth(_btnSelectTrackingMode, -1);
      ButtonBar.SetButtonWidth(btnTourneyStatus, -1);

      ButtonBarUseNarrowSpace = true;
    }



    protected override void OnFirstAppearanceBackgroundThread()
    {
      base.OnFirstAppearanceBackgroundThread();
    }


    /// <summary>
    /// Waits for the list to sync before sorting or configuring, so the selection and filters apply
    /// to current entries.
    /// </summary>
    public override async void OnAppearing()
    {
      base.OnAppearing();

      await _playerEntryListView.WaitForSyncToFinish();

      // A pending configuration clears the selection first, so a stale selection cannot trigger
      // the action button against the new filter.
      if (_tourneyPlayersPageModel.NeedConfigure)
      {
        SuspendLayout();
        _playerEntryListView.ClearSelection();
        _playerEntryListView.Sort();
        ResumeLayout();

        await DoConfiguration();

      }
      else
      {
        _tourneyPlayersPageModel.TourneyPlayerViewModel.Update();
        _playerEntryListView.Sort();
      }


    }


    public override void OnDisappearing()
    {
      base.OnDisappearing();
    }

    private async Task DoConfiguration()
    {
      // Configuration reads the player statuses, so it waits until the game status has loaded.
      await _gameStatus.WaitForLoadToFinishAsync();

      SuspendLayout();
      ButtonBar.SuspendLayout();


      _tourneyPlayersPageModel.DoConfiguration();


      if (_tourneyPlayersPageModel.ConfiguredForTrackingOp.HasValue)
      {
        var isAdd = _tourneyPlayersPageModel.ConfiguredForTrackingOp.Value.IsAdd;
        var trackingAction = _tourneyPlayersPageModel.ConfiguredForTrackingOp.Value.Action;

        if (isAdd)
        {
          // Only each player's latest entry is listed, and only when the configured action can be
          // applied to that player's status.
          _playerEntryListView.ShowItems(trackingAction.EnableMultiSelectForAdd,
                                    item => item.PlayerEntry.IsLatestEntry && trackingAction.CanAdd(item.PlayerStatus)
                                    );
        }
        else
        {
          _playerEntryListView.ShowItems(trackingAction.EnableMultiSelectForUndo,
                                    item => item.PlayerEntry.IsLatestEntry && trackingAction.CanUndo(item.PlayerStatus)
                                    );
        }
      }
      else
      {
        // With no configured operation, multi-select is off and the list shows its entries without
        // a filter.
        _playerEntryListView.ShowItems(false, null);
      }

      ButtonBar.ResumeLayout();
      ResumeLayout();
    }

    private void OnPlayerSelectionChanged()
    {
      SuspendLayout();
      ButtonBar.SuspendLayout();

      _tourneyPlayersPageModel.OnPlayerSelectionChanged(_playerEntryListView.SelectedPlayerEntry, _playerEntryListView.MultiSelectedPlayers.Count);

      ButtonBar.ResumeLayout();
      ResumeLayout();
    }




    private async void OnActionButtonClicked()
    {
      var playerStatuses = _playerEntryListView.GetSelectedPlayers();
      var selectedActions = _tourneyPlayersPageModel.TourneyPlayerViewModel.SelectedActions.SafeCopy();

      // Decided before the action runs, because the action can change the model's configuration
      // and selection state that this check reads.
      bool needSelectLatestEntry = (!_tourneyPlayersPageModel.ConfiguredForTrackingOp.HasValue && selectedActions.Count == 1 && selectedActions[0].PlayerTrackingType== PlayerTrackingType.Player) || _tourneyPlayerViewModel.ReEntryChecked;

      // Only adds of a player type change the prize pool, so undo actions and other tracking types
      // skip the confirmation.
      if (_gameStatus.IsTourneyInTheMoney)
      {
        bool anyAdd = selectedActions.Any(i=>i.IsAdd && i.PlayerTrackingType == PlayerTrackingType.Player);
        if (anyAdd)
        {
          // Cancelling the warning aborts before anything is applied, so no player is changed.
          if (await WarnOnAddingPlayerWhenInTheMoney() == false)
          {
            return;
          }
        }
      }



      // On failure the selection is left as it is and no success notification is shown.
      if (!_tourneyPlayersPageModel.OnActionButtonClicked(playerStatuses))
      {
        XMessageBox.ShowMessage("Failed to perform action for one or more players.");
        return;
      }

      // restore selection on "ReEntry" or Singles
      if (needSelectLatestEntry)
      {
        // Reads the first selected player before checking the count, so an empty selection here
        // would throw; the selection is only restored when exactly one player was acted on.
        var playerStatus = playerStatuses[0];

        if (playerStatuses.Count == 1)
        {
          // Posted so the list first catches up with the new entry created by the action;
          // otherwise LatestEntry could point to an entry the list does not show yet.
          XObject.PostToUIThread(async () =>
          {
            await _playerEntryListView.WaitForSyncToFinish();
            _playerEntryListView.SelectedPlayerEntry = playerStatus.LatestEntry;

            _playerEntryListView.Sort();
          });
        }
      }

      if (playerStatuses.Count == 1)
      {
        XPlatform.NotificationMessage($"Performed {selectedActions.Count} Action(s)");
      }
      else
      {
        XPlatform.NotificationMessage($"Performed {selectedActions.Count} Action(s) for {playerStatuses.Count} Players");
      }
    }

    private async Task<bool> WarnOnAddingPlayerWhenInTheMoney()
    {
      return await XMessageBox.ShowMessageAsync("Tournament is in-the-money.\n\nAdding an entry will change the current prize allocations.", "Warning", XMessageBoxButtons.OkCancel);
    }

    /// <summary>
    /// Moves the list selection from an older entry to the same player's latest entry.
    /// </summary>
    private void _tourneyPlayerViewModel_GotoLatestEntryRequested()
    {
      var player = _tourneyPlayerViewModel?.SelectedPlayerEntry?.PlayerStatus;
      if (!XLog.AssertNotNull(player, "Selected PlayerStatus"))
      {
        return;
      }


      _playerEntryListView.SelectedPlayerEntry = player.LatestEntry;
    }
  }
}
