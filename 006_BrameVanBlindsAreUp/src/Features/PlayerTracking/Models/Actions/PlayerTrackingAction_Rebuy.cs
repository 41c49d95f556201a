/*
 * Defines the rebuy action, handled one player at a time, which moves PlayerStatus.RebuyCount
 * together with the game's PayCalc.Rebuys counter. Behaviour forks on RebuysAddKnockouts. When it
 * is set, a rebuy brings a knocked-out player back in, LatestEntry is marked as a Rebuy, and
 * numbers-only rebuys also move PayCalc.Knockouts. CanAdd and CanUndo read the flag from the
 * player, while PlayerActionAdd and the numbers-only methods read it from the game status.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_Rebuy : PlayerTrackingAction
    {
        public PlayerTrackingAction_Rebuy() : base(PlayerTrackingType.Rebuy, "Rebuy", "Rebuys", Color.SeaGreen, nameof(XPayoutCalculatorModel.Rebuys), nameof(XPayoutCalculatorModel.MaxTotalRebuys), nameof(GameStatusModel.ShowRebuys), nameof(PlayerStatus.RebuyCount))
        {
            PageTitleForAdd = "Add a Player Rebuy";
            PageTitleForUndo = "Undo a Player Rebuy";

            EnableMultiSelectForAdd = false;
            EnableMultiSelectForUndo = false;
        }

        public override bool CanAdd(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanAdd)))
                return false;

            // When rebuys count as knockouts, both a player still in and one already knocked out
            // qualify; otherwise only a player still in the tournament qualifies.
            if (playerStatus.RebuysAddKnockouts)
                return playerStatus.IsInTournament || playerStatus.IsKnockedOut;

            return playerStatus.IsInTournament;
        }


        public override bool CanUndo(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;

            // With rebuys counted as knockouts, only the most recent entry can be undone, so it
            // must itself be a Rebuy; PlayerActionAdd sets that type.
            return playerStatus.RebuyCount > 0 && (!playerStatus.RebuysAddKnockouts || playerStatus.LatestEntry.EntryType == PlayerEntryType.Rebuy);
        }


        /// <summary>
        /// Batch size is ignored; the text names the selected player, and the button is disabled
        /// with no player or when CanAdd refuses.
        /// </summary>
        public override void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Single
            if (playerStatus != null && CanAdd(playerStatus))
            {
                buttonText = playerStatus.GetShortScreenName() + $" Rebuys\nto Stay in Tournament";
                return;
            }

            buttonText = $"Player Rebuys\nto Stay in Tournament";
            buttonEnabled = false;
        }


        public override void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Single
            if (playerStatus != null && CanUndo(playerStatus))
            {
                buttonText = "Undo " + playerStatus.GetShortScreenName() + $" Rebuy\n(Player Stays in Tournament)";
                return;
            }

            buttonText = $"Undo Player Rebuy\n(Player Stays in Tournament)";
            buttonEnabled = false;
        }


        protected override bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(gameStatus.CanAddRebuys, nameof(gameStatus.CanAddRebuys), nameof(PlayerActionAdd)))
                return false;

            // The two modes need opposite states: with RebuysAddKnockouts the player must be out
            // of the tournament, otherwise still in. A failed assert returns false before anything
            // changes.
            if (gameStatus.RebuysAddKnockouts)
            {
                if (!XLog.Assert(!playerStatus.IsInTournament, "!" + nameof(playerStatus) + "." + nameof(playerStatus.IsInTournament), nameof(PlayerActionAdd)))
                    return false;
            }
            else
            {
                if (!XLog.Assert(playerStatus.IsInTournament, nameof(playerStatus) + "." + nameof(playerStatus.IsInTournament), nameof(PlayerActionAdd)))
                    return false;
            }

            playerStatus.AddRebuy(eventTime);
            // LatestEntry is read after AddRebuy has run, and the Rebuy type set here is what this
            // class's CanUndo and the player action's CanUndo check.
            if (gameStatus.RebuysAddKnockouts)
                playerStatus.LatestEntry.EntryType = PlayerEntryType.Rebuy;
            gameStatus.PayCalc.Rebuys++;
            return true;
        }


        protected override bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.CanUndoRebuys, nameof(gameStatus.CanUndoRebuys), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(playerStatus.RebuyCount > 0, nameof(playerStatus) + "." + nameof(playerStatus.RebuyCount) + " > 0", nameof(PlayerActionUndo)))
                return false;

            // RemoveRebuy runs before the game counter is checked; a zero PayCalc.Rebuys is only
            // logged and true is still returned.
            playerStatus.RemoveRebuy();
            if (gameStatus.PayCalc.Rebuys == 0)
                XLog.InternalError("Player/Stats mismatch for Rebuys!");
            else
                gameStatus.PayCalc.Rebuys--;
            return true;
        }


        protected override bool NumbersOnlyActionAdd(GameStatusModel gameStatus)
        {
            if (gameStatus.RebuysAddKnockouts)
            {
                // The knockout counter rises only if CanAddKnockouts holds and the base add
                // counts the rebuy (it returns true even when the rebuy maximum refuses it).
                bool addKnockout = XLog.Assert(gameStatus.CanAddKnockouts, nameof(gameStatus.CanAddKnockouts), nameof(NumbersOnlyActionAdd));
                // Saving the rebuy count lets the method detect a base call that returned true
                // without counting. If Rebuys is 8 both before and after, no rebuy and no knockout
                // are added.
                int rebuys = gameStatus.PayCalc.Rebuys;
                if (!base.NumbersOnlyActionAdd(gameStatus) || gameStatus.PayCalc.Rebuys == rebuys)
                    return false;
                if (addKnockout)
                    gameStatus.PayCalc.Knockouts++;
                return true;
            }
            return base.NumbersOnlyActionAdd(gameStatus);
        }


        protected override bool NumbersOnlyActionUndo(GameStatusModel gameStatus)
        {
            // The base undo runs first. Only after it succeeds, and only when rebuys count as
            // knockouts, is PayCalc.Knockouts lowered, guarded by CanUndoKnockouts.
            if (!base.NumbersOnlyActionUndo(gameStatus))
                return false;
            if (gameStatus.RebuysAddKnockouts)
            {
                if (!XLog.Assert(gameStatus.CanUndoKnockouts, nameof(gameStatus.CanUndoKnockouts), nameof(NumbersOnlyActionUndo)))
                    return false;

                gameStatus.PayCalc.Knockouts--;
            }
            return true;
        }
    }
}
