/*
 * Drives a per-player panel of tracking rows, one TourneyPlayerViewRowData per action, each with
 * an add and an undo checkbox. A change to the selected entry, the undo toggle, the re-entry tick
 * or any row checkbox leads to UpdateRows, which refreshes every row from the player's status and
 * sets header, re-entry and undo-toggle visibility. UpdateRows then calls UpdateActionOptions,
 * which applies rules across rows (linked bounties, undo mode clearing adds, re-entry forcing
 * adds) and rebuilds SelectedActions from the ticked rows. The _updating flag makes the checkbox
 * handlers return early while these methods write checkbox values themselves.
 */
namespace BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels
{
   using System;
   using System.Collections.Generic;
   using XLib;
   using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

   public partial class TourneyPlayerViewModel : XObject
   {
      public PlayerEntry SelectedPlayerEntry
      {
         get => Get<PlayerEntry>(null);
         set => Set(value);
      }

      private string SelectedPlayerDisplayName
      {
         set => Set(value);
      }

      private bool NoSelectionMessageVisible
      {
         set => Set(value);
      }

      private string NoSelectionMessage
      {
         set => Set(value);
      }

      private bool PlayerStatusMessageVisible
      {
         set => Set(value);
      }

      public string PlayerStatusMessage
      {
         set => Set(value);
      }

      public bool ShowUndoOptionsVisible
      {
         get => GetBool(false);
         private set => Set(value);
      }

      public bool ShowUndoOptionsChecked
      {
         get => GetBool(false);
         private set => Set(value);
      }

      private bool GotoLatestEntryVisible
      {
         set => Set(value);
      }

      public void OnGotoLatestEntryClicked()
      {
         GotoLatestEntryRequested();
      }

      public event Action GotoLatestEntryRequested;

      private bool ReEntryVisible
      {
         set => Set(value);
      }

      private bool ReEntryEnabled
      {
         set => Set(value);
      }

      public bool ReEntryChecked
      {
         get => GetBool(false);
         set => Set(value);
      }

      private bool AddUndoHeadersGoneWhenNotVisible
      {
         set => Set(value);
      }

      private bool ShowHeaderAdd
      {
         set => Set(value);
      }

      private bool ShowHeaderUndo
      {
         set => Set(value);
      }

      public TourneyPlayerViewModel(GameStatusModel gameStatus)
      {
         AllRowData = new List<TourneyPlayerViewRowData>();
         SelectedActions = new XCollection<PlayerTrackingOp>(false);

         _gameStatus = gameStatus;
         SelectedPlayerEntry = null;
         NoSelectionMessageVisible = false;
         NoSelectionMessage = "Select a Player";
         ShowUndoOptionsVisible = false;
         ShowUndoOptionsChecked = false;
         ReEntryVisible = false;
         ReEntryEnabled = false;
         ReEntryChecked = false;

         // Rows are kept in AllRowData in this order, which is also the order SelectedActions is
         // filled in; the early-bird row uses its singular label and no rule below refers to it by
         // field.
         _rowDataPlayer = AddRowData(PlayerTrackingAction.ActionPlayer);
         AddRowData(PlayerTrackingAction.ActionEarlyBird, true);
         _rowDataBounty = AddRowData(PlayerTrackingAction.ActionBounty);
         _rowDataRebuy = AddRowData(PlayerTrackingAction.ActionRebuy);
         _rowDataAddOn = AddRowData(PlayerTrackingAction.ActionAddOn);
         _rowDataKnockout = AddRowData(PlayerTrackingAction.ActionKnockout);
         // Handlers are bound only after every row field exists, because they read those fields
         // and _gameStatus.
         Bind(nameof(ReEntryChecked), OnReEntryCheckedChanged);
         Bind(nameof(SelectedPlayerEntry), OnSelectedPlayerEntryChanged, true);
         Bind(nameof(ShowUndoOptionsChecked), UpdateRows);
      }

      public void ConfigureForTrackingOp(PlayerTrackingOp? playerTrackingOp)
      {
         // Passing null returns the panel to full mode; neither field change refreshes the rows,
         // so Update must be called afterwards.
         ConfiguredForSingleTrackingOp = playerTrackingOp.HasValue;
         SingleTrackingOp = playerTrackingOp;
      }

      public void Update()
      {
         OnSelectedPlayerEntryChanged();
      }

      public void UpdateNoSelectionMessage(bool multiSelectEnabled)
      {
         if (multiSelectEnabled)
            NoSelectionMessage = "Select Single Player\nor\nTick Multiple Players";
         else
            NoSelectionMessage = "Select a Player";
      }

      private void OnSelectedPlayerEntryChanged()
      {
         SelectedPlayerDisplayName = SelectedPlayerEntry?.PlayerStatus.DisplayName ?? "";
         NoSelectionMessageVisible = SelectedPlayerEntry == null;
         // UpdateRows, called below, replaces this with whether any row has an undo available, or
         // false in single-operation mode.
         ShowUndoOptionsVisible = !ConfiguredForSingleTrackingOp && SelectedPlayerEntry != null && SelectedPlayerEntry.IsLatestEntry;
         GotoLatestEntryVisible = SelectedPlayerEntry != null && !SelectedPlayerEntry.IsLatestEntry;
         UpdateRows();
      }

      private void OnAddOptionCheckedChanged()
      {
         // Returns early while UpdateRows or UpdateActionOptions are writing checkbox values, so
         // their own writes do not start a second refresh.
         if (_updating)
            return;
         UpdateActionOptions();
      }

      private void OnUndoOptionCheckedChanged()
      {
         if (_updating)
            return;
         UpdateActionOptions();
      }

      private void UpdateRows()
      {
         _updating = true;

         var anyAddableRowsFound = false;
         var anyUndoableRowsFound = false;
         // Single-operation mode allows undo checkboxes at once; full mode only once the undo
         // toggle is ticked.
         var enableUndoOptions = ConfiguredForSingleTrackingOp || ShowUndoOptionsChecked;
         var anyUndoAvailableFound = false;
            
         foreach (var viewRowData in AllRowData)
         {
            // An older entry gets every row blanked and unticked, and its flags stay false, so
            // headers, re-entry and the undo toggle all end hidden; a null selection also blanks
            // the rows through the other branch.
            if (SelectedPlayerEntry != null && !SelectedPlayerEntry.IsLatestEntry)
              viewRowData.Update(null, SingleTrackingOp, false);
            else
            {
               viewRowData.Update(SelectedPlayerEntry?.PlayerStatus, SingleTrackingOp, enableUndoOptions);
               if (viewRowData.AddOptionVisible)
                  anyAddableRowsFound = true;
               if (viewRowData.UndoOptionVisible)
                  anyUndoableRowsFound = true;
               if (viewRowData.UndoOptionAvailable)
                  anyUndoAvailableFound = true;
            }
         }
         // Both modes set the headers the same way; single-operation mode also hides the re-entry
         // and undo toggles.
         if (ConfiguredForSingleTrackingOp)
         {
            AddUndoHeadersGoneWhenNotVisible = false;
            ShowHeaderAdd = anyAddableRowsFound;
            ShowHeaderUndo = anyUndoableRowsFound;
            ReEntryVisible = false;
            ShowUndoOptionsVisible = false;
         }
         else
         {
            AddUndoHeadersGoneWhenNotVisible = false;
            ShowHeaderAdd = anyAddableRowsFound;
            ShowHeaderUndo = anyUndoableRowsFound;
            // Re-entry is only offered while the knockout row shows its add checkbox.
            ReEntryVisible = _rowDataKnockout.AddOptionVisible;
            ShowUndoOptionsVisible = anyUndoAvailableFound;
         }
         _updating = false;
         UpdateActionOptions();
      }

      private void UpdateActionOptions()
      {
         _updating = true;
         // With linked bounties, the bounty add mirrors the linked rows and is disabled so it
         // cannot be changed on its own; for example, with bounties linked to rebuys and the rebuy
         // add ticked, the bounty add is shown, disabled and ticked.
         if (_gameStatus.PayCalc.ShowBounties && _gameStatus.PayCalc.BountiesAreLinked)
         { 
            if (_rowDataPlayer.AddOptionVisible && _gameStatus.PayCalc.BountiesLinkToBuyIns || 
                _rowDataRebuy.AddOptionVisible && _gameStatus.PayCalc.BountiesLinkToRebuys || 
                _rowDataAddOn.AddOptionVisible && _gameStatus.PayCalc.BountiesLinkToAddOns)
            {
               _rowDataBounty.AddOptionVisible = true;
               _rowDataBounty.AddOptionEnabled = false;
               _rowDataBounty.AddOptionChecked = _rowDataPlayer.AddOptionChecked || _rowDataRebuy.AddOptionChecked ||
                                                 _rowDataAddOn.AddOptionChecked;
            }
            // The bounty undo is mirrored only when its checkbox is already shown and a linked
            // row's undo is shown too.
            if (_rowDataBounty.UndoOptionVisible && (_rowDataPlayer.UndoOptionVisible && _gameStatus.PayCalc.BountiesLinkToBuyIns ||
                _rowDataRebuy.UndoOptionVisible && _gameStatus.PayCalc.BountiesLinkToRebuys || _rowDataAddOn.UndoOptionVisible && _gameStatus.PayCalc.BountiesLinkToAddOns))
            {
               _rowDataBounty.UndoOptionEnabled = false;
               _rowDataBounty.UndoOptionChecked = _rowDataPlayer.UndoOptionChecked || _rowDataRebuy.UndoOptionChecked ||
                                           _rowDataAddOn.UndoOptionChecked;
            }
         }
         // In undo mode every add checkbox is disabled and cleared, so only undo operations reach
         // SelectedActions.
         var showingUndoOptions = (ShowUndoOptionsVisible && ShowUndoOptionsChecked);
         foreach (var viewRowData in AllRowData)
         {
            if (showingUndoOptions)
            {
               viewRowData.AddOptionEnabled = false;
               viewRowData.AddOptionChecked = false;
            }
            else if (!viewRowData.AddOptionVisible)
               viewRowData.AddOptionChecked = false;
            // Hidden checkboxes are cleared so a leftover tick cannot become a selected action.
            if (!viewRowData.UndoOptionVisible)
               viewRowData.UndoOptionChecked = false;
         }
         // Re-entry is unticked and locked while undoing, and unlocked otherwise.
         if (showingUndoOptions)
         {
            ReEntryChecked = false;
            ReEntryEnabled = false;
         }
         else
            ReEntryEnabled = true;
         // Ticking re-entry forces the player add and the knockout add to be shown, ticked and
         // disabled, so both are selected together and neither can be unticked alone.
         if (!_rowDataKnockout.AddOptionVisible)
            ReEntryChecked = false;
         else
            if (ReEntryChecked)
            {
               _rowDataPlayer.AddOptionChecked = true;
               _rowDataPlayer.AddOptionVisible = true;
               _rowDataPlayer.AddOptionEnabled = false;
               _rowDataKnockout.AddOptionChecked = true;
               _rowDataKnockout.AddOptionVisible = true;
               _rowDataKnockout.AddOptionEnabled = false;
            } 
         _updating = false;
         // The message and SelectedActions are rebuilt last so they reflect the final checkbox
         // states.
         UpdatePlayerStatusMessage();
         UpdateSelectedActionsCollection();
      }

      private void OnReEntryCheckedChanged()
      {
         if (_updating)
            return;
         if (!ReEntryChecked)
         {
            // The forced ticks are released here because a row refresh in full mode keeps an add
            // tick; without this, both adds would stay ticked after re-entry is removed.
            if (_rowDataPlayer.AddOptionVisible)
               _rowDataPlayer.AddOptionChecked = false;
            if (_rowDataKnockout.AddOptionVisible)
               _rowDataKnockout.AddOptionChecked = false;
         }
         UpdateRows();
      }

      private void UpdatePlayerStatusMessage()
      {
         var playerStatus = SelectedPlayerEntry?.PlayerStatus;
         if (playerStatus == null)
         {
            PlayerStatusMessageVisible = false;
            PlayerStatusMessage = "";
            return;
         }
         if (playerStatus.IsInTournament)
         {
            // An entry count above one while still in the tournament, for example 2, reads as a
            // re-entry.
            if (playerStatus.EntryCount > 1)
               PlayerStatusMessage = "Re-Entered Tournament";
            else
               PlayerStatusMessage = "Playing in Tournament";
         }
         else if (playerStatus.IsKnockedOut)
            PlayerStatusMessage = "Knocked out of Tournament";
         else
            PlayerStatusMessage = "Not in Tournament";
         PlayerStatusMessageVisible = true;
      }

      private void UpdateSelectedActionsCollection()
      {
         // Emptied even when nothing is selected; otherwise filled row by row in AllRowData order,
         // add before undo within a row.
         SelectedActions.Clear();
         if (SelectedPlayerEntry == null)
            return;
         foreach (var rowData in AllRowData)
         {
            if (rowData.AddOptionChecked)
               SelectedActions.Add(rowData.TrackingAction.TrackingOpAdd);
            if (rowData.UndoOptionChecked)
               SelectedActions.Add(rowData.TrackingAction.TrackingOpUndo);
         }
      }

      private TourneyPlayerViewRowData AddRowData(PlayerTrackingAction trackingAction, bool useSingularLabel = false)
      {
         var viewRowData = new TourneyPlayerViewRowData(_gameStatus, trackingAction, useSingularLabel);
         // Every row's checkbox change feeds back into UpdateActionOptions, unless a refresh is
         // under way.
         viewRowData.Bind(nameof(TourneyPlayerViewRowData.AddOptionChecked), OnAddOptionCheckedChanged);
         viewRowData.Bind(nameof(TourneyPlayerViewRowData.UndoOptionChecked), OnUndoOptionCheckedChanged);
         AllRowData.Add(viewRowData);
         return viewRowData;
      }
   }
}
