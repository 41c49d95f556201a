/*
 * Represents one row of the player panel: a label, the player's value for one tracking action, and
 * an add and an undo checkbox whose visibility, enabled state and tick are derived in Update. With
 * no player or a hidden action the row is blanked. Otherwise Update chooses between a forced-add
 * case for a player with nothing recorded (or, for a single operation, a buy-in or rebuy for a
 * player outside the tournament), a single-operation case showing only the matching checkbox, and
 * a full case ruled by CanAdd and CanUndo. TourneyPlayerViewModel reads these values back after
 * each Update to apply rules across rows.
 */
namespace BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels
{
   using System;
   using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
   using XLib;

   public partial class TourneyPlayerViewRowData : XObject
   {
      public string LabelText
      {
         get => GetString("");
         private set => Set(value);
      }

      private string ValueText
      {
         set => Set(value);
      }

      public bool AddOptionVisible
      {
         get => GetBool(false);
         set => Set(value);
      }

      public bool UndoOptionVisible
      {
         get => GetBool(false);
         set => Set(value);
      }

      public bool AddOptionEnabled
      {
         set => Set(value);
      }

      public bool UndoOptionEnabled
      {
         set => Set(value);
      }

      public bool AddOptionChecked
      {
         get => GetBool(false);
         set => Set(value);
      }

      public bool UndoOptionChecked
      {
         get => GetBool(false);
         set => Set(value);
      }

      public TourneyPlayerViewRowData(GameStatusModel gameStatus, PlayerTrackingAction trackingAction, bool useSingularLabel)
      {
         _gameStatus = gameStatus;
         TrackingAction = trackingAction;
         // The label form is chosen once, at construction.
         LabelText = useSingularLabel ? trackingAction.TileSingularTitle : trackingAction.TilePluralTitle;
      }

      public void Update(PlayerStatus playerStatus, PlayerTrackingOp? singleTrackingOp, bool enableUndoOptions)
      {
         var showAction = TrackingAction.Show(_gameStatus);
         // A hidden action or no player collapses the row and clears both ticks, so the row adds
         // nothing to the selected actions.
         if (playerStatus == null || !showAction)
         {
            LabelValueGoneWhenNotVisible = true;
            ActionsGoneWhenNotVisible = true;
            LabelAndValueVisible = false;
            ValueText = "";
            AddOptionVisible = false;
            UndoOptionVisible = false;
            AddOptionEnabled = false;
            UndoOptionEnabled = false;
            AddOptionChecked = false;
            UndoOptionChecked = false;
            UndoOptionAvailable = false;
            return;
         }
         LabelValueGoneWhenNotVisible = false;
         ActionsGoneWhenNotVisible = false;
         LabelAndValueVisible = true;
         // Values display as "-" for null, false or 0, "Yes" for true, and otherwise as text, so
         // an int of 3 shows "3".
         var value = playerStatus.GetProperty(TrackingAction.PlayerStatusPropertyName);
         if (value == null)
            ValueText = "-";
         else if (value is bool boolValue)
         {
            ValueText = boolValue ? "Yes" : "-";
         }
         else if (value is int intValue)
         {
            ValueText = intValue == 0 ? "-" : value.ToString();
         }
         else
            ValueText = value.ToString();

         var addOptionEnabled = TrackingAction.CanAdd(playerStatus);
         var undoOptionEnabled = TrackingAction.CanUndo(playerStatus);
         var useAddOptionDisabled = !playerStatus.IsInTournament;
         var noOtherValues = !playerStatus.HasAnyCounts;
         // With a single operation this holds only for a player outside the tournament being
         // bought in or rebought; without one it holds when the player has no counts at all.
         var useAddOptionChecked = singleTrackingOp.HasValue
            ? useAddOptionDisabled &&
                singleTrackingOp.Value.IsAdd &&
                (singleTrackingOp.Value.Action == PlayerTrackingAction.ActionPlayer ||
                 singleTrackingOp.Value.Action == PlayerTrackingAction.ActionRebuy)
            : noOtherValues;
         if (useAddOptionChecked)
         {
            // In that case a None-type row is shown, disabled and ticked, a Bounty row is shown
            // for the user to choose, an EarlyBird row is shown only when the player has no
            // counts, and other rows are hidden; no undo is offered.
            var useAddOptionVisible = TrackingAction.PlayerTrackingType == PlayerTrackingType.None ||
                                      (TrackingAction.PlayerTrackingType == PlayerTrackingType.EarlyBird && noOtherValues) ||
                                      TrackingAction.PlayerTrackingType == PlayerTrackingType.Bounty;
            AddOptionVisible = useAddOptionVisible;
            AddOptionEnabled = TrackingAction.PlayerTrackingType != PlayerTrackingType.None;
            if (TrackingAction.PlayerTrackingType == PlayerTrackingType.None )
               AddOptionChecked = true;
            UndoOptionVisible = false;
            UndoOptionEnabled = false;
            UndoOptionChecked = false;
            UndoOptionAvailable = false;
         }
         else if (singleTrackingOp.HasValue)
         {
            // Only the row matching the operation shows a checkbox, ticked and disabled; for
            // example, a rebuy undo with undo enabled and CanUndo true shows only the rebuy row's
            // undo, ticked.
            var operationMatch = singleTrackingOp.Value.Action == TrackingAction;
            AddOptionVisible = operationMatch && addOptionEnabled && singleTrackingOp.Value.IsAdd;
            UndoOptionVisible = operationMatch && undoOptionEnabled && singleTrackingOp.Value.IsUndo && enableUndoOptions;
            AddOptionEnabled = false;
            UndoOptionEnabled = false;
            AddOptionChecked = AddOptionVisible;
            UndoOptionChecked = UndoOptionVisible;
            // Bounty and EarlyBird rows that can be undone are also offered when the single
            // operation is an undo of a None-type action, and appear unticked and enabled once
            // undo options are on.
            UndoOptionAvailable = undoOptionEnabled && singleTrackingOp.Value.IsUndo &&
                                  singleTrackingOp.Value.PlayerTrackingType == PlayerTrackingType.None &&
                                  (TrackingAction.PlayerTrackingType == PlayerTrackingType.Bounty ||
                                   TrackingAction.PlayerTrackingType == PlayerTrackingType.EarlyBird);
            if (UndoOptionAvailable && enableUndoOptions)
            {
               UndoOptionVisible = true;
               UndoOptionEnabled = true;
               UndoOptionChecked = false;
            }
         }
         else
         {
            AddOptionVisible = addOptionEnabled;
            UndoOptionVisible = undoOptionEnabled && enableUndoOptions;
            AddOptionEnabled = addOptionEnabled;
            UndoOptionEnabled = undoOptionEnabled && enableUndoOptions;
            if (!enableUndoOptions)
               UndoOptionChecked = false;
            // This reports CanUndo even while the undo toggle is off, which is what lets the view
            // model show that toggle before it is ticked; the add tick is kept across refreshes.
            UndoOptionAvailable = undoOptionEnabled;
         }
      }

      private bool LabelValueGoneWhenNotVisible
      {
         set => Set(value, nameof(LabelValueGoneWhenNotVisible));
      }

      private bool LabelAndValueVisible
      {
         set => Set(value);
      }

      private bool ActionsGoneWhenNotVisible
      {
         set => Set(value, nameof(ActionsGoneWhenNotVisible));
      }
   }
}
