/*
 * Holds the display state of one tournament tracking row for a player: a label, a formatted value,
 * and add and undo options with separate visible, enabled and checked flags. The constructor fixes
 * the tracking action and the label. Update then recomputes the flags from the player's status, an
 * optional pending operation and whether actions are shown, and falls back to HideRow when the row
 * should not appear. Update builds either a default view with a preset add choice or an answers
 * view that reflects the pending operation, and UndoOptionAvailable records whether this row's
 * undo can follow that operation.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;

public class TourneyPlayerViewRowData : XObject {
    
    /// <summary>
    /// Game status passed to the action's Show check on each Update.
    /// </summary>
    GameStatusModel _gameStatus;

    public readonly PlayerTrackingAction RowTrackingAction;
    
    /// <summary>
    /// isSingular picks between the action's singular and plural tile titles; the label is set only
    /// here, and neither HideRow nor Update changes it.
    /// </summary>
    public TourneyPlayerViewRowData(GameStatusModel gameStatus, PlayerTrackingAction trackingAction, bool isSingular) {
        _gameStatus = gameStatus;
        RowTrackingAction = trackingAction;
        LabelText = isSingular ? trackingAction.TileSingularTitle : trackingAction.TilePluralTitle;
    }

    public PlayerTrackingType TrackingType => RowTrackingAction.PlayerTrackingType;

    public bool LabelValueGoneWhenNotVisible {
        get => GetBool();
        private set => Set(value);
    }

    public bool LabelAndValueVisible {
        get => GetBool();
        private set => Set(value);
    }

    public string LabelText {
        get => GetString();
        private set => Set(value);
    }

    public string ValueText {
        get => GetString();
        private set => Set(value);
    }

    public bool ActionsGoneWhenNotVisible {
        get => GetBool();
        private set => Set(value);
    }

    public bool AddOptionVisible {
        get => GetBool();
        set => Set(value);
    }

    public bool UndoOptionVisible {
        get => GetBool();
        set => Set(value);
    }

    public bool AddOptionEnabled {
        get => GetBool();
        set => Set(value);
    }

    public bool UndoOptionEnabled {
        get => GetBool();
        set => Set(value);
    }

    public bool AddOptionChecked {
        get => GetBool();
        set => Set(value);
    }

    public bool UndoOptionChecked {
        get => GetBool();
        set => Set(value);
    }

    /// <summary>
    /// Unlike the other flags this is a plain property, not stored through Set; Update sets it true
    /// only where this row's undo can be offered.
    /// </summary>
    public bool UndoOptionAvailable { get; private set; }
    
    /// <summary>
    /// Collapses both the label/value area and the action area, and clears the value, every option
    /// flag and availability.
    /// </summary>
    public void HideRow() {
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
    }

    public void Update(PlayerStatus playerStatus, PlayerTrackingOp? actionOp, bool showActions) {

        // A missing status, or an action whose Show rejects the current game status, blanks and
        // collapses the whole row.
        if(playerStatus is null || RowTrackingAction.Show(_gameStatus) == false) {
            HideRow();
            return;
        }
        
        LabelValueGoneWhenNotVisible = false;
        ActionsGoneWhenNotVisible = false;
        LabelAndValueVisible = true;

        var propValue = playerStatus.GetProperty(RowTrackingAction.PlayerStatusPropertyName);

        // Zero-like values read as a dash: null, false and integer 0 all show "-", so a count of 3
        // shows "3" while 0 shows "-"; other types use ToString.
        if(propValue is null) {
            ValueText = "-";
        }
        else if(propValue is bool valueBool) {
            ValueText = valueBool ? "Yes" : "-";
        }
        else if(propValue is int valueInt) {
            ValueText = valueInt == 0 ? "-" : propValue.ToString();
        }
        else {
            ValueText = propValue.ToString();
        }

        var actionType = TrackingType;
        
        var can_add = RowTrackingAction.CanAdd(playerStatus);

        var can_undo = RowTrackingAction.CanUndo(playerStatus);

        var noCounts = playerStatus.HasAnyCounts == false;

        // An operation counts as adding a player or a rebuy only if it is an add whose Action
        // equals ActionPlayer or ActionRebuy.
        var opAddPlayer = actionOp.HasValue && actionOp.Value.IsAdd && actionOp.Value.Action == PlayerTrackingAction.ActionPlayer;

        var opAddRebuy = actionOp.HasValue && actionOp.Value.IsAdd && actionOp.Value.Action == PlayerTrackingAction.ActionRebuy;

        var showDefault = false;

        // The default view is possible only when actions are hidden: with an operation it applies
        // to a player outside the tournament or to an add of a player or rebuy; without one it
        // applies when the player has no counts.
        if(showActions == false) {
            if(actionOp.HasValue) {
                showDefault = playerStatus.IsInTournament == false || opAddPlayer || opAddRebuy;
            }
            else {
                showDefault = noCounts;
            }
        }

        if(showDefault) {
            
            // && binds tighter than ||, so each row type is tested on its own: with an operation,
            // Player and Rebuy rows show only for a matching add, EarlyBird only with no counts,
            // and Bounty always; without one, Player and Bounty always show, EarlyBird only with
            // no counts, and Rebuy never.
            var showAdd = actionOp.HasValue 
                ? (actionType is PlayerTrackingType.Player && opAddPlayer || actionType is PlayerTrackingType.Rebuy && opAddRebuy || actionType is PlayerTrackingType.EarlyBird && noCounts || actionType is PlayerTrackingType.Bounty)
                : (actionType is PlayerTrackingType.Player || actionType is PlayerTrackingType.EarlyBird && noCounts || actionType is PlayerTrackingType.Bounty);

            AddOptionVisible = showAdd;
        
            // Player and Rebuy adds are shown checked and locked, while other rows stay
            // toggleable; for those other rows AddOptionChecked keeps its earlier value.
            AddOptionEnabled = actionType is not (PlayerTrackingType.Player or PlayerTrackingType.Rebuy);
            
            if(actionType is PlayerTrackingType.Player or PlayerTrackingType.Rebuy) {
                AddOptionChecked = true;
            }

            UndoOptionVisible = false;
            UndoOptionEnabled = false;
            UndoOptionChecked = false;
            
            UndoOptionAvailable = false;

            return;
        }
        
        // But we are not building a default view (ie. we are showing selection answers) so
        // look at the op to decide what to show
        
        // showing answers

        if(actionOp.HasValue) {
            // showing answers and have an opp
            
            // If the opp is this row then enable whe appropriate ops
            var isThisRow = actionOp.Value.Action == RowTrackingAction;

            // Only the row matching the operation shows its option, and it is disabled and checked
            // so the pending choice appears as a fixed answer; undo also needs showActions.
            AddOptionVisible = isThisRow && can_add && actionOp.Value.IsAdd;
            UndoOptionVisible = isThisRow && can_undo && actionOp.Value.IsUndo && showActions;
            
            AddOptionEnabled = false;
            UndoOptionEnabled = false;
            AddOptionChecked = AddOptionVisible;
            UndoOptionChecked = UndoOptionVisible;
            
            // Reset before the checks below so any row they do not match ends up unavailable.
            UndoOptionAvailable = false; 
            
            // Undoing a player makes the bounty and early-bird rows available, and undoing a rebuy
            // or add-on makes the bounty row available; or combines patterns inside the single is
            // test, so the first check reads Player && (Bounty or EarlyBird).
            if(can_undo) {
                // Does support opp undo
                if(actionOp.Value.IsUndo) {
                    // We have such a op
                    
                    // Does opp undo suppose ad row. Symmetry isn't needed, since bounty kills
                    // uses rebuy but re-buy isn't cancelled.
                    
                    if(actionOp.Value.PlayerTrackingType is PlayerTrackingType.Player && actionType is PlayerTrackingType.Bounty or PlayerTrackingType.EarlyBird) {
                        UndoOptionAvailable = true;
                    }
                    else if(actionOp.Value.PlayerTrackingType is PlayerTrackingType.Rebuy && actionType is PlayerTrackingType.Bounty) {
                        UndoOptionAvailable = true;
                    }
                    else if(actionOp.Value.PlayerTrackingType is PlayerTrackingType.AddOn && actionType is PlayerTrackingType.Bounty) {
                        UndoOptionAvailable = true;
                    }
                }
            }

            // A dependent undo becomes an enabled, unchecked choice only when actions are shown;
            // otherwise the row keeps the disabled state set above.
            if(UndoOptionAvailable && showActions) {
                UndoOptionVisible = true;
                UndoOptionEnabled = true;
                UndoOptionChecked = false;
            }
        }
        else {
            // showing answers and no opp
            
            AddOptionVisible = can_add;
            // With no operation the options follow CanAdd and CanUndo, and undo is offered only
            // when actions are shown.
            UndoOptionVisible = can_undo && showActions;
            
            AddOptionEnabled = can_add;
            UndoOptionEnabled = can_undo && showActions;
            
            // UndoOptionChecked is cleared only when actions are hidden; when actions are shown,
            // the earlier check state is kept.
            if(showActions == false) {
                UndoOptionChecked = false;
            }
            // Availability follows CanUndo even when actions are hidden and the undo option is not
            // visible.
            UndoOptionAvailable = can_undo;
        }        
    }
}
