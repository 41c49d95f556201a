/*
 * Runs the page where tournament players are picked from a filterable entry list and tracking
 * actions are applied to them. The constructor puts a PlayerEntryListView on the left and a
 * TourneyPlayerView on the right, wires both to the shared TourneyPlayersPageModel, and binds the
 * action button's enabled state, text and colour to that model. Selection changes in the list flow
 * into the page model, and the model calls back through an event to tick the selected entry. On
 * appearing, the page either configures the list for a single tracking operation or refreshes the
 * player view, then reapplies filters and can select a player passed in page parameters. The
 * action button runs the chosen actions through the page model after an in-the-money warning
 * check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.Features.Seating.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.PlayerTracking;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking;

public partial class TourneyPlayersPage : XPageBaseView
{
    #region Fields

    /// <summary>
    /// Shared game status taken from BlindsModel; DoConfiguration waits on its load and the
    /// in-the-money warning reads it.
    /// </summary>
    private readonly GameStatusModel            _gameStatus;
    private readonly TourneyPlayersPageModel    _tourneyPlayersPageModel;
    private readonly TourneyPlayerViewModel     _tourneyPlayerViewModel;
    /// <summary>
    /// Left-hand list of player entries; its single selection and ticked items feed the page model.
    /// </summary>
    private PlayerEntryListView                 _playerEntryListView;
    private TourneyPlayerView                   _tourneyPlayerView;
    /// <summary>
    /// Created in InitButtonBarButtons, not in the constructor; its enabled state, text and colour
    /// are bound to the page model.
    /// </summary>
    private XCustomButton2                      _btnDoAction;

    #endregion

    #region Constructor

    public TourneyPlayersPage (XPageViewType pageViewType, XPagesViewModel controlsViewModel) : 
        base (pageViewType, controlsViewModel)
    { 
        _gameStatus                 = BlindsModel.GameStatus;
        _tourneyPlayersPageModel    = controlsViewModel.TourneyPlayersPageModel;
        _tourneyPlayerViewModel     = _tourneyPlayersPageModel.TourneyPlayerViewModel;
        _tourneyPlayerViewModel.GotoLatestEntryRequested += _tourneyPlayerViewModel_GotoLatestEntryRequested;

        // Sets Title now, and again on every later PageTitle change.
        BindAndRunNow (_tourneyPlayersPageModel, nameof (_tourneyPlayersPageModel.PageTitle), () => 
        { Title = _tourneyPlayersPageModel.PageTitle; });

        // These bindings rely on _btnDoAction already existing, and only InitButtonBarButtons
        // assigns it, so the button bar must be built before this point.
        _btnDoAction.BindToSource (nameof (_btnDoAction.Enabled)   , _tourneyPlayersPageModel, nameof (_tourneyPlayersPageModel.ActionButtonEnabled));
        _btnDoAction.BindToSource (nameof (_btnDoAction.Text)      , _tourneyPlayersPageModel, nameof (_tourneyPlayersPageModel.ActionButtonText));
        _btnDoAction.BindToSource (nameof (_btnDoAction.ForeColor) , _tourneyPlayersPageModel, nameof (_tourneyPlayersPageModel.ActionButtonTextColor));

        _playerEntryListView = new PlayerEntryListView (
            _tourneyPlayersPageModel.PlayerFilterModel,
            controlsViewModel.BlindsModel.GameStatus);
        _playerEntryListView.Borders                = new (0, 0, 1, 0);
        _playerEntryListView.BindToSource           (nameof (_playerEntryListView.MultiSelectEnabled), _tourneyPlayersPageModel, nameof (_tourneyPlayersPageModel.MultiSelectEnabled));
        // Each tick or untick in the list is forwarded to the page model with both event arguments
        // unchanged.
        _playerEntryListView.ItemCheckedChanged     += (p, c) => _tourneyPlayersPageModel.OnPlayerCheckedChanged (p, c);

        _tourneyPlayerView = new TourneyPlayerView (_tourneyPlayersPageModel.TourneyPlayerViewModel);

        var layout = new XTableLayoutView();
        layout.SetCellView                          (0, 0, _playerEntryListView);
        layout.SetCellView                          (0, 1, _tourneyPlayerView);
        layout.SetColumnWidths                      (40f, 60f);

        // A change of the single selected entry and any change to the multi-selected set both run
        // the same handler, so the page model is always given both values together.
        Bind (_playerEntryListView, nameof (_playerEntryListView.SelectedPlayerEntry), () => OnPlayerSelectionChanged (false));
        _playerEntryListView.MultiSelectedPlayers.CollectionChanged += (s, e) => OnPlayerSelectionChanged (true);

        // The page model raises this when the current selection must be ticked in multi-select
        // mode.
        _tourneyPlayersPageModel.EnsureSelectedPlayerEntryIsTicked  += OnEnsureSelectedPlayerEntryIsTicked;

        ContentView = layout;
    }

    // Pressing 'Run Seating' changes to the Toy Seating Page
    protected override void InitButtonBarButtons()
    {
        // The seating button's own click handling is turned off so that its click goes to the page
        // model instead.
        var btnRunSeat      = new RunSeatingButton (ControlsViewModel, addClickHandler: false);
        btnRunSeat.Click    += (_, _) => _tourneyPlayersPageModel.OnRunSeatingButtonClicked();
        ButtonBar.AddButton (btnRunSeat, 1);
        // With GoneWhenNotVisible false, the button keeps its place in the bar while
        // SeatingButtonVisible hides it.
        btnRunSeat.GoneWhenNotVisible = false;
        btnRunSeat.BindVisibleTo (ControlsViewModel.TourneyPlayersPageModel, nameof (_tourneyPlayersPageModel.SeatingButtonVisible));
        ButtonBar.SetButtonWidth (btnRunSeat, -1);

        ButtonBar.AddEmptyNarrowSpace();

        // Initial label only; once the constructor binds Text, ActionButtonText from the page
        // model replaces it.
        _btnDoAction = ButtonBar.AddImageButton ("Add Player\nto Tourney", null, OnActionButtonClicked, 1);
        _btnDoAction.Padding = _btnDoAction.Padding.WithLeftSetTo (5).WithRightSetTo (5);
        _btnDoAction.BoldFont  = true;

        ButtonBar.AddEmptyNarrowSpace();

        var btnTourneyStatus = ButtonBar.AddImageButton ("Tourney\nStatus", null, 
            () => ControlsViewModel.NavigateTo (XPageViewType.TourneyStatusPage), 1);
        btnTourneyStatus.MaxFontSize *= .7f;        // Allow Tourney button to fit
        btnTourneyStatus.Padding = btnTourneyStatus.Padding.WithLeftSetTo (5).WithRightSetTo (5);
        ButtonBar.SetButtonWidth (btnTourneyStatus, -1);
        
        ButtonBarUseNarrowSpace = true;
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Async void because it overrides a lifecycle hook; the awaits let the list finish syncing,
    /// and the game status finish loading, before the list is reshaped.
    /// </summary>
    public override async void OnAppearing()
    {
        base.OnAppearing();

        // Got here by selecting a player by Player Id?
        var playerId = 0;
        // Only an int stored under "SelectByPlayerId" counts; a missing key or a value of another
        // type leaves playerId at 0, and then no player is selected at the end.
        if (PageParams != null && 
            PageParams.TryGetValue ("SelectByPlayerId", out var v) && 
            v is int i)
        {
            playerId    = i;
        }

        ShowBreadcrumbsInTitle   = _tourneyPlayersPageModel.IsRequestConfigureForAnyAction;

        // The list is cleared and sorted only after its pending sync finishes, so these steps act
        // on the synced items.
        await _playerEntryListView.WaitForSyncToFinish();
        if (_tourneyPlayersPageModel.NeedConfigure)
        {
            // Layout is suspended across the clear and the sort so that the list is laid out once.
            SuspendLayout();
            _playerEntryListView.ClearSelection();
            _playerEntryListView.Sort();
            ResumeLayout();
            await DoConfiguration();
        }
        else
        {
            // Set the tournament values
            _tourneyPlayerViewModel.Update();

            // Ensure nothing selected
            _playerEntryListView.Sort();
        }

        // Filters are reapplied on both paths, after configuration has chosen which items may
        // show.
        _playerEntryListView.ReapplyFilters();

        // Selected player?
        if (playerId > 0)
        {
            // Runs last, so the selection acts on the filtered and sorted list.
            _playerEntryListView.SelectItemByPlayerId (playerId);
        }
    }

    public override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    public override void OnNavigatingBack()
    {
        base.OnNavigatingBack();

        // The page model is told only after the base handling has run.
        _tourneyPlayersPageModel.OnNavigatingBack();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Waits for the game status to load, lets the page model configure itself, then tells the list
    /// whether multi-select is on and which items may show. Without a single tracking op,
    /// multi-select stays off and the item filter stays null.
    /// </summary>
    private async Task DoConfiguration()
    {
        // Wait until disk model load completed to get the LatestEntry of each PlayerStatus
        await _gameStatus.WaitForLoadToFinishAsync();

        SuspendLayout();
        ButtonBar.SuspendLayout();

        _tourneyPlayersPageModel.DoConfiguration();

        // Show items for multiselect ops
        var enableMultiSelect           = false;
        Func<PlayerEntryListItem, bool>? allowItem = null;

        if (_tourneyPlayersPageModel.IsConfiguredForSingleTrackingOp)
        {
            var isAdd                   = _tourneyPlayersPageModel.ConfiguredTrackingOp.Value.IsAdd;
            var playerTrackingAction    = _tourneyPlayersPageModel.ConfiguredTrackingOp.Value.Action;
            // Example: an add op shows only each player's latest entry for which CanAdd accepts
            // the player status, with multi-select taken from EnableMultiSelectForAdd; an undo op
            // uses CanUndo and EnableMultiSelectForUndo instead.
            if (isAdd)
            {
                enableMultiSelect       = playerTrackingAction.EnableMultiSelectForAdd;
                allowItem               = item => item.PlayerEntry.IsLatestEntry &&
                                                  playerTrackingAction.CanAdd (item.PlayerStatus);
            }
            else
            {
                enableMultiSelect       = playerTrackingAction.EnableMultiSelectForUndo;
                allowItem               = item => item.PlayerEntry.IsLatestEntry &&
                                                  playerTrackingAction.CanUndo (item.PlayerStatus);
            }
        }

        _playerEntryListView.ShowItems (enableMultiSelect, allowItem);

        // Layouts resume in the reverse order of their suspension.
        ButtonBar.ResumeLayout();
        ResumeLayout();
    }

    // SelectedPlayerEntry or MultiSelectedPlayers may be changing
    private void OnPlayerSelectionChanged (bool mostLikelyMultiSelect)
    {
        SuspendLayout();
        ButtonBar.SuspendLayout();

        // The page model gets the single selected entry and the multi-selected set on every
        // change, whichever of them changed.
        _tourneyPlayersPageModel.OnPlayerSelectionChanged (_playerEntryListView.SelectedPlayerEntry, _playerEntryListView.MultiSelectedPlayers.SafeCopy());

        ButtonBar.ResumeLayout();
        ResumeLayout();
    }

    // Ensure selected entry is ticked
    private void OnEnsureSelectedPlayerEntryIsTicked()
    {
        // Both guards log through XLog and return: ticking only applies with multi-select on and
        // an entry selected.
        if (!XLog.Assert (_playerEntryListView.MultiSelectEnabled, nameof (_playerEntryListView.MultiSelectEnabled), nameof (OnEnsureSelectedPlayerEntryIsTicked)))
            return;
        if (!XLog.AssertNotNull (_playerEntryListView.SelectedPlayerEntry, nameof (_playerEntryListView.SelectedPlayerEntry), nameof (OnEnsureSelectedPlayerEntryIsTicked)))
            return;

        // The lookup and the tick run on the UI thread and this call waits for them, so the entry
        // is ticked before the handler returns.
        XObject.RunOnUIThreadAndWait (() =>
        {
            var selectedItem    = _playerEntryListView.GetSelectedPlayerListItem();
            if (!XLog.AssertNotNull (selectedItem, "Selected PlayerEntryListItem", nameof (OnEnsureSelectedPlayerEntryIsTicked)))
                return;

            selectedItem.IsChecked  = true;
        });
    }

    // Perform Action
    // - Selected player entry is the latest entry for the player and the Op.Action == Ops.AddPlayer
    // - Selected player entry is not the latest but MultiSelectOps has action(s) to perform
    private async void OnActionButtonClicked()
    {
        // Players come from the list and actions from the player view model; both are read before
        // the first await.
        var playerStatuses      = _playerEntryListView.GetSelectedPlayers();
        var selectedActions     = _tourneyPlayerViewModel.SelectedActions.SafeCopy();
        // With no players selected, only an XLog assert results and nothing is performed.
        if (!XLog.AssertNotNull (playerStatuses, nameof (playerStatuses), nameof (OnActionButtonClicked)) ||
            !XLog.Assert (playerStatuses.Count > 0, "playerStatuses.Count > 0", nameof (OnActionButtonClicked)))
            return;

        // Read before the action is performed; it decides whether the list later jumps to the
        // player's latest entry.
        var needSelectLatestEntry = _tourneyPlayersPageModel.IsConfiguredForAnyAction;

        // Declining the in-the-money warning cancels the whole click before any action is
        // performed.
        if (!await WarnIfAddingPlayerWhenInTheMoney (selectedActions))
            return;

        // Perform action (Add, AddPrimaryOnServer, Undo, Drop, etc.)
        if (!await _tourneyPlayersPageModel.OnActionButtonClicked (playerStatuses))
        {
            // One message covers any player whose action failed; no success notification follows.
            XMessageBox.ShowMessage ("Failed to perform action for one or more players.");
            return;
        }

        if (needSelectLatestEntry)
        {
            var playerStatus    = playerStatuses[0];
            // The jump to the latest entry happens only for a single player; with several players
            // the selection is left as it is.
            if (playerStatuses.Count == 1)
            {
                // Select latest entry for player
                PostToUIThread (async () =>
                {
                    // Give the seat info time to finish drawing
                    await _playerEntryListView.WaitForSyncToFinish();
                    // Runs after the list sync finishes; the list is then sorted again with the
                    // latest entry selected.
                    _playerEntryListView.SelectedPlayerEntry = playerStatus.LatestEntry;

                    _playerEntryListView.Sort();
                });
            }
        }

        // Example: 2 actions for 1 player give "Performed 2 Actions"; 1 action for 3 players gives
        // "Performed 1 Action for 3 Players".
        var s = $"Performed {selectedActions.Count} Action{(selectedActions.Count == 1 ? "" : "s")}";

        if (playerStatuses.Count == 1)
        {
            XPlatform.NotificationMessage (s);
        }
        else
        {
            // Multiple players have been added
            XPlatform.NotificationMessage ($"{s} for {playerStatuses.Count} Player{(playerStatuses.Count == 1 ? "" : "s")}");
        }
    }

    /// <summary>
    /// Returns false only when the tourney is in the money, at least one selected op is an add of
    /// PlayerTrackingType.Player, and the user declines the warning. Example: in the money with
    /// only adds of other tracking types, it returns true without asking.
    /// </summary>
    private async Task<bool> WarnIfAddingPlayerWhenInTheMoney (IReadOnlyList<PlayerTrackingOp> selectedActions)
    {
        if (_gameStatus.IsTourneyInTheMoney)
        {
            // Check if adding buyin or addon
            var needWarning     = false;
            foreach (var op in selectedActions)
            {
                // The first matching add is enough, so the loop stops there.
                if (op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Player)
                {
                    needWarning = true;
                    break;
                }
            }

            if (needWarning)
            {
                var warn    = await WarnOnAddingPlayerWhenInTheMoney();
                if (!warn)
                    return false;
            }
        }

        return true;
    }

    #endregion
}
