/*
 * Backs the tourney players page. It keeps a pending configuration request, either any action or
 * one add or undo operation for a tracking type, and drives an action button whose values are
 * applied to bound properties through a 100 ms delayed task on the UI thread. Player selection and
 * check events assign or clear tentative seats, deferring a seat change until a player entry is
 * selected. A click on the action button reorders the selected operations, runs each one for each
 * selected player through the game status, applies seating and moves one bounty chip. It then
 * either navigates back or refreshes the view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;
using System.Collections.Specialized;
using XLib;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.PlayerTracking
{
    public partial class TourneyPlayersPageModel : XObject // PUBLIC
    {

        public bool MultiSelectEnabled { get { return GetBool(); } private set { Set(value); } }

        public bool SeatingButtonVisible { get { return GetBool(); } private set { Set(value); } }

        public bool ActionButtonEnabled { get { return GetBool(); } private set { Set(value); } }
        public string ActionButtonText { get { return GetString(); } private set { Set(value); } }
        /// <summary>
        /// Color.Black is passed to Get here, and the constructor also assigns Color.Black, so the
        /// button text starts black.
        /// </summary>
        public Color ActionButtonTextColor { get { return Get(Color.Black); } private set { Set(value); } }

        public bool NeedConfigure { get; private set; }
        /// <summary>
        /// True while the requested operation is null, which is the state after
        /// RequestConfigureForAnyAction, including right after construction.
        /// </summary>
        public bool IsRequestConfigureForAnyAction { get { return !RequestConfigureForTrackingOp.HasValue; } }
        public PlayerTrackingOp? ConfiguredTrackingOp { get; private set; }
        /// <summary>
        /// This and IsConfiguredForAnyAction are exact complements, both derived from whether
        /// ConfiguredTrackingOp holds a value.
        /// </summary>
        public bool IsConfiguredForSingleTrackingOp { get { return ConfiguredTrackingOp.HasValue; } }
        public bool IsConfiguredForAnyAction { get { return !ConfiguredTrackingOp.HasValue; } }

        /// <summary>
        /// Raised by RequestEnsureSelectedPlayerEntryIsTicked; with no subscribers the raise does
        /// nothing.
        /// </summary>
        public event Action EnsureSelectedPlayerEntryIsTicked;

        // CONSTRUCTION

        public TourneyPlayersPageModel(XPagesViewModel viewModel) // CALLED-BY: <ctor>
        {
            _pagesViewModel = viewModel;
            // _gameStatus must be read before TourneyPlayerViewModel is built, because that view
            // model is constructed from it.
            _gameStatus = _pagesViewModel.BlindsModel.GameStatus;
            PlayerFilterModel = new PlayerFilterModel(viewModel.BlindsModel.PlayerDatabase);
            TourneyPlayerViewModel = new TourneyPlayerViewModel(_gameStatus);
            // Lets changes to the chosen actions refresh the action button while in any-action
            // mode.
            TourneyPlayerViewModel.SelectedActions.CollectionChanged += OnSelectedActionsCollectionChanged;

            PageTitle = " ";
            MultiSelectEnabled = false;

            // Ties SeatingButtonVisible to the seating model's SeatingEnabled property through
            // UpdateSeatingButtonVisible.
            BindAndRunNow(_pagesViewModel.BlindsModel.Seating, nameof(SeatingModel.SeatingEnabled), UpdateSeatingButtonVisible);

            ActionButtonEnabled = false;
            ActionButtonText = "";
            ActionButtonTextColor = Color.Black;

            // Starts in any-action mode, so OnSelectedActionsCollectionChanged refreshes the
            // button from the first change on.
            RequestConfigureForAnyAction();
        }

        //////// PRIVATE

        private readonly XPagesViewModel _pagesViewModel;
        private readonly GameStatusModel _gameStatus;
        public readonly PlayerFilterModel PlayerFilterModel;
        public readonly TourneyPlayerViewModel TourneyPlayerViewModel;

        /// <summary>
        /// Null means any action is requested; otherwise it holds the add or undo operation for one
        /// tracking type.
        /// </summary>
        private PlayerTrackingOp? RequestConfigureForTrackingOp;
        /// <summary>
        /// A seat change that arrived while no player entry was selected; OnPlayerSelectionChanged
        /// applies it once and then clears it.
        /// </summary>
        private PlayerStatus _needToSetSeatPlayerStatus;
        private bool _needToSetSeatIsChecked;
        /// <summary>
        /// Created on the first UpdateActionButton call and reused afterwards; each call starts it
        /// again.
        /// </summary>
        private XDelayedTask _delayedUpdateActionButton;
        /// <summary>
        /// Pending button values, copied into the public properties by UpdateActionButtonNow when
        /// the delayed task runs.
        /// </summary>
        private bool _actionButtonEnabled;
        private string _actionButtonText;
        private Color _actionButtonColor;


        public void RequestEnsureSelectedPlayerEntryIsTicked()
        {
            EnsureSelectedPlayerEntryIsTicked?.Invoke();
        }

        //////// UPDATE

        private void UpdateSeatingButtonVisible()
        {
            SeatingButtonVisible = _pagesViewModel.BlindsModel.Seating.SeatingEnabled;
        }

        public void RequestConfigureForAnyAction()
        {
            NeedConfigure = true;
            RequestConfigureForTrackingOp = null;
        }

        public void RequestConfigureForAdd(PlayerTrackingType trackingType)
        {
            NeedConfigure = true;
            RequestConfigureForTrackingOp = new PlayerTrackingOp(true, trackingType);
        }

        public void RequestConfigureForUndo(PlayerTrackingType trackingType)
        {
            NeedConfigure = true;
            RequestConfigureForTrackingOp = new PlayerTrackingOp(false, trackingType);
        }

        public void OnPlayerSelectionChanged(PlayerEntry playerEntry, IReadOnlyList<PlayerStatus> checkedPlayerStatuses)
        {
            // The selected entry is stored first, so that SetPlayerSeat and the view model's
            // seating logic below see the new selection.
            TourneyPlayerViewModel.SelectedPlayerEntry = playerEntry;
            int checkedCount = checkedPlayerStatuses.Count;

            // In any-action mode the button is handled by OnSelectedActionsCollectionChanged
            // instead, so only single-operation mode updates it here.
            if (playerEntry != null && IsConfiguredForSingleTrackingOp) // if picked and one action, then update action status (multi actions depend on checked too)
            {
                bool isAdd = ConfiguredTrackingOp.Value.IsAdd;
                var action = ConfiguredTrackingOp.Value.Action;
                action.ActionButtonProperties(isAdd, playerEntry?.PlayerStatus, checkedCount,
                    out var text, out var enabled);
                // Only add operations use the action's own colour; undo text is always black.
                var color = isAdd ? action.ActionTextColor : Color.Black;
                UpdateActionButton(enabled, text, color);
            }

            // Applies a seat change deferred by OnPlayerCheckedChanged, using its stored checked
            // value, then clears it so it runs once.
            if (_needToSetSeatPlayerStatus != null) {
                SetPlayerSeat(_needToSetSeatPlayerStatus, _needToSetSeatIsChecked);
                _needToSetSeatPlayerStatus = null;
            }
        }

        public void OnPlayerCheckedChanged(PlayerStatus playerStatus, bool isChecked)
        {
            // With seating disabled, check changes do not affect seats at all.
            if (_gameStatus.Seating.SeatingEnabled)
            {
                if (TourneyPlayerViewModel.SelectedPlayerEntry != null) {
                    SetPlayerSeat(playerStatus, isChecked); // SetPlayerSeat may call TourneyPlayerViewModel.UpdateNow which can REENTER OnPlayerCheckedChanged...!
                } else {
                    // Only the latest deferred request is kept; a later check change before any
                    // selection overwrites the earlier one.
                    _needToSetSeatPlayerStatus = playerStatus;
                    _needToSetSeatIsChecked = isChecked;
                }
            }
        }

        private void SetPlayerSeat(PlayerStatus playerStatus, bool isChecked) // INTERNAL: ASSERT SelectedActions UP TO DATE!!!
        {
            // The seating flags come from the view model's current SelectedActions, so they must
            // reflect the actions chosen for this player.
            GetSeatingActions(out bool seatingLateForPlayerAdd, out bool seatingLateForKnockout, out bool seatingUnlockSeat, out bool seatingReassignSeat);

            bool hasTentative = _gameStatus.Seating.GetTentativeSeat(playerStatus.PlayerId) != null;
            // A checked player who already has a tentative seat keeps it untouched. Example:
            // checked, no tentative seat, Add Player selected, then a random tentative seat is
            // assigned. Unchecked, or checked with no late add or rebuy selected, then any
            // tentative seat is cleared and the seating section is refreshed.
            if (!isChecked || !hasTentative) { // may be needed for a late add knockout or late add player
                if (isChecked && (seatingLateForPlayerAdd | seatingLateForKnockout)) {
                    _gameStatus.Seating.AssignTentativeRandomSeat(playerStatus);
                } else {
                    _gameStatus.Seating.ClearTentativeRandomSeat(playerStatus);
                    TourneyPlayerViewModel.UpdateSeatingSection();
                }
            }
        }

        public async Task<bool> OnActionButtonClicked(List<PlayerStatus> selectedPlayerStatuses) // could FAIL OnActionButtonClicked if SelectedPlayer not ticked (and other reasons)
        {
            // A null list returns false before any action, seating or navigation happens.
            if (!XLog.AssertNotNull(selectedPlayerStatuses, nameof(selectedPlayerStatuses))) {
                return false;
            }

            // Stays true only if every DoAction call below succeeds; one failure makes the whole
            // click report false.
            bool anyActionDone = true;
            // One timestamp, rounded to seconds, is shared by every action and seating change from
            // this click.
            var startTime = XUtils.RoundToSeconds(DateTime.UtcNow);
            // The reordering below acts on this list; the view model's SelectedActions is still
            // read later by GetSeatingActions.
            List<PlayerTrackingOp> selectedActions = TourneyPlayerViewModel.SelectedActions.OwnSafeCopy();

            // WE NEED TO MOVE SOME ACTIONS TO THE LAST IN ORDER TO PROPERLY CALCULATE NON-CHIP POINTS (GameStatusModel::GetRewardPoints)
            // 1. KNOCKOUTPLAYER SHOULD BE MOVED TO LAST IF CHIP ACTIONS SUCH AS REBUY ARE SELECTED SIMULTANEOUSLY
            if (selectedActions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Knockout) != -1) { // IF SELECTED ACTIONS CONTAINS KNOCKOUTPLAYER
                // Example: [Knockout, Rebuy, Bounty] becomes [Rebuy, Bounty, Knockout]. With
                // RebuysAddKnockouts it becomes [Bounty, Knockout, Rebuy], and the bounty step
                // then gives [Knockout, Rebuy, Bounty].
                int indexForChipAction = selectedActions.FindIndex(op => op.IsAdd && (op.PlayerTrackingType == PlayerTrackingType.AddOn || op.PlayerTrackingType == PlayerTrackingType.Rebuy));
                if (indexForChipAction != -1) {
                    int indexForKnockout = selectedActions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Knockout);
                    PlayerTrackingOp tmp = selectedActions[indexForKnockout];
                    selectedActions.RemoveAt(indexForKnockout);
                    selectedActions.Add(tmp);
                    // With rebuys adding knockouts, a rebuy needs the knockout first, so it follows it.
                    int indexForRebuy = selectedActions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Rebuy);
                    if (_gameStatus.RebuysAddKnockouts && indexForRebuy != -1) {
                        tmp = selectedActions[indexForRebuy];
                        selectedActions.RemoveAt(indexForRebuy);
                        selectedActions.Add(tmp);
                    }
                }
            }
            // 2. BOUNTY START STACK SIZE SHOULD BE MOVED TO LAST ALWAYS
            int indexForBountyStartStackSize = selectedActions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Bounty);
            // A list with one operation has nothing to reorder.
            if (indexForBountyStartStackSize != -1 && selectedActions.Count > 1) {
                PlayerTrackingOp op = selectedActions[indexForBountyStartStackSize];
                selectedActions.RemoveAt(indexForBountyStartStackSize);
                selectedActions.Add(op);
            }


            // Filled by GetBountyTransferInfo for a knockout or an undo knockout, and used after
            // all actions to move a bounty chip.
            PlayerStatus captorPlayerStatus = null;
            PlayerStatus captorPlayerStatusTentative = null;
            string captorOldLatestNotes = null;
            if(this.TourneyPlayerViewModel.KnockedOutByEnabled && this.TourneyPlayerViewModel.KnockedOutByPlayer != null) { // additional processing for bounty coins
                bool hasKnockoutAction = selectedActions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Knockout) != -1;
                // Only handled when exactly one player is selected. The knockout-by player is set
                // before the transfer info is read, while the undo path reads the info before
                // clearing it.
                if(hasKnockoutAction && XLog.Assert(selectedPlayerStatuses.Count == 1)) {
                    selectedPlayerStatuses[0].LatestEntry.KnockedOutByPlayer = this.TourneyPlayerViewModel.KnockedOutByPlayer; // knockedOutBy player set
                    this.TourneyPlayerViewModel.GetBountyTransferInfo(out captorPlayerStatus, out captorPlayerStatusTentative, out captorOldLatestNotes); // knockedOutBy player get
                }

            }

            bool hasUndoKnockoutAction = selectedActions.FindIndex(op => op.IsUndo && op.PlayerTrackingType == PlayerTrackingType.Knockout) != -1;
            if(hasUndoKnockoutAction && XLog.Assert(selectedPlayerStatuses.Count == 1)) {
                this.TourneyPlayerViewModel.GetBountyTransferInfo(out captorPlayerStatus, out captorPlayerStatusTentative, out captorOldLatestNotes); // knockedOutBy player get
                selectedPlayerStatuses[0].LatestEntry.KnockedOutByPlayer = null; // knockedOutBy player set
            }

            bool hasKnockoutAction1 = false;
            // Runs every reordered operation for each selected player in turn, continuing after
            // failures.
            foreach(PlayerStatus playerStatus in selectedPlayerStatuses) {
                foreach (PlayerTrackingOp playerTrackingOp in selectedActions)
                {
                    if (!_gameStatus.DoAction(playerTrackingOp, playerStatus, startTime))
                    {
                        anyActionDone = false;
                    }

                    // Records whether any seated player is being knocked out, which forces the
                    // seating step below even when seating is disabled.
                    if (playerStatus.HasSeat && playerTrackingOp.IsAddKnockout)
                    {
                        hasKnockoutAction1 = true;
                    }
                }
            }

            //////// CONTINUE SEATING AFTER ALL ACTIONS DECIDED

            if (_gameStatus.Seating.SeatingEnabled | hasKnockoutAction1)
            {
                SeatingModel seating = _gameStatus.Seating;

                // Flags are taken from the view model's SelectedActions; order does not matter for
                // them, so the reordered list is not needed here.
                GetSeatingActions(out bool seatingLateForPlayerAdd, out bool seatingLateForKnockout, out bool seatingUnlockSeat, out bool seatingReassignSeat);

                var seatingLateEnabled = seatingLateForPlayerAdd | seatingLateForKnockout;

                foreach (var playerStatus in selectedPlayerStatuses)
                {
                    // Computes each player's next seat from the flags; players with no next seat
                    // are skipped, and seats are applied one player at a time.
                    seating.GetSeatingActionText(playerStatus, seatingLateEnabled, seatingUnlockSeat, seatingReassignSeat, out TableSeat? nextSeat, out var notUsed);
                    if (nextSeat != null) {
                        await seating.ApplySeating(playerStatus, nextSeat.Value, startTime);
                    }
                }

                // Tentative seats from check events are discarded once real seating is applied.
                seating.ClearTentativeSeats();
            }

            // Moves one bounty chip from captorPlayerStatus to captorPlayerStatusTentative, only
            // when every action succeeded and the first holds at least one chip.
            if (anyActionDone && captorPlayerStatus != null && captorPlayerStatusTentative != null && captorPlayerStatus.BountyChipCount > 0) {
                captorPlayerStatus.BountyChipCount -= 1;
                captorPlayerStatusTentative.BountyChipCount += 1;
            }

            // A successful single-operation click leaves the page; otherwise the view model is
            // refreshed to show the new state.
            if (anyActionDone && IsConfiguredForSingleTrackingOp) {
                _pagesViewModel.NavigateBack(); // if (IsConfiguredForSingleTrackingOp) // when possible go back to Blinds or Timer page
            } else {
                TourneyPlayerViewModel.Update();
            }

            return anyActionDone;
        }

        /// <summary>
        /// All flags start false and are raised by any matching operation, so several operations
        /// can combine. Example: Rebuy plus Undo Knockout sets late-for-knockout and reassign-seat.
        /// </summary>
        private void GetSeatingActions(out bool seatingLateForPlayerAdd, out bool seatingLateForKnockout, out bool seatingUnlockSeat, out bool seatingReassignSeat)
        {
            seatingLateForPlayerAdd = false;
            seatingLateForKnockout = false;
            seatingUnlockSeat = false;
            seatingReassignSeat = false;

            foreach (PlayerTrackingOp trackingOp in TourneyPlayerViewModel.SelectedActions)
            {
                if (trackingOp.IsAddPlayer) {
                    seatingLateForPlayerAdd = true;
                }
                if (trackingOp.IsAddPlayer && trackingOp.IsAddKnockout)
                {
                    seatingLateForKnockout = true;
                }
                // A rebuy counts as a late entry for seating purposes, the same as a late
                // knockout.
                if (trackingOp.IsAddRebuy) {
                    seatingLateForKnockout = true;
                }
                if (trackingOp.IsUndoPlayer || trackingOp.IsAddKnockout) {
                    seatingUnlockSeat = true;
                }
                if (trackingOp.IsUndoKnockout) {
                    seatingReassignSeat = true;
                }
            }
        }

        public void OnNavigatingBack()
        {
            // could have run Seating, so clear all tentative data
            _gameStatus.Seating.ClearTentativeSeats();
        }

        private void OnSelectedActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // In single-operation mode the button is set from OnPlayerSelectionChanged, so
            // collection changes are ignored there.
            if (IsRequestConfigureForAnyAction) {
                UpdateActionButtonForAnyAction();
            }
        }

        /// <summary>
        /// Picks one of four states: no player, no action, one action described by the action
        /// itself, or several actions. Example: three actions for a selected player gives an
        /// enabled black button reading the short screen name, a line break and "3 Actions".
        /// </summary>
        private void UpdateActionButtonForAnyAction()
        {
            bool enabled = false;
            string text;
            Color textColor = Color.Black;
            PlayerStatus playerStatus = TourneyPlayerViewModel.SelectedPlayerEntry?.PlayerStatus;
            if (playerStatus == null) {
                text = "Player\nNot Selected";
            } else if (TourneyPlayerViewModel.SelectedActions.Count == 0)  {
                text = "Action\nNot Selected";
            } else if (TourneyPlayerViewModel.SelectedActions.Count == 1)  {
                PlayerTrackingOp trackingOp = TourneyPlayerViewModel.SelectedActions[0];
                // A checked count of 0 is passed here, unlike OnPlayerSelectionChanged, which
                // passes the real count.
                trackingOp.Action.ActionButtonProperties(trackingOp.IsAdd, playerStatus, 0, out text, out enabled);
                textColor = trackingOp.Action.ActionTextColor;
            } else  {
                enabled = true;
                text = $"{playerStatus.GetShortScreenName()}:\n{TourneyPlayerViewModel.SelectedActions.Count} Actions";
            }

            UpdateActionButton(enabled, text, textColor);
        }

        /// <summary>
        /// Because only the latest values are stored, several calls before the delayed task runs
        /// end with the values from the last call.
        /// </summary>
        private void UpdateActionButton(bool enabled, string text, Color color)
        {
            _actionButtonEnabled = enabled;
            _actionButtonText = text;
            _actionButtonColor = color;

            if (_delayedUpdateActionButton == null) {
                _delayedUpdateActionButton = new XDelayedTask(UpdateActionButtonNow, 100, runOnUIThread: true);
            }
            _delayedUpdateActionButton.Start();
        }

        private void UpdateActionButtonNow()
        {
            ActionButtonEnabled = _actionButtonEnabled;
            ActionButtonText = _actionButtonText;
            ActionButtonTextColor = _actionButtonColor;
        }

        public void OnRunSeatingButtonClicked()
        {
            // Stays null when no player is selected, so the seating page is opened without
            // parameters.
            Dictionary<string, object> pageParams = null;
            if (TourneyPlayerViewModel.SelectedPlayerEntry != null)
            {
                pageParams = new Dictionary<string, object>();
                // A pending take-next-random-seat action selects the current random seat;
                // otherwise the page selects by player id, falling back to 0.
                if (TourneyPlayerViewModel.HasSeatingAction && TourneyPlayerViewModel.SeatingActionIsTakeNextRandomSeat) {
                    pageParams["SelectCurrentRandomSeat"] = true;
                } else {
                    pageParams["SelectByPlayerId"] = TourneyPlayerViewModel.SelectedPlayerEntry?.PlayerStatus?.PlayerId ?? 0;
                }
            }
            XObject.RunOnUIThreadAndWait(() => { // BLOCKED: RunOnUIThread will be stuck until OnNavigatedTo for RunSeatingPage has completed
                // This page's navigation entry is cleared before moving to the seating page.
                _pagesViewModel.ClearNavigationForPage(XPageViewType.TourneyPlayersPage);
                _pagesViewModel.NavigateTo(XPageViewType.RunSeating, pageParams);
            });
        }
    }
}
