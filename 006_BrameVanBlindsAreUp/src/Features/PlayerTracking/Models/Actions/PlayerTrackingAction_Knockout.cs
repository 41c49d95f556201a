/*
 * Defines the knockout action, which knocks one player at a time out of the tournament or undoes a
 * knockout, changing the player's KnockoutCount and the game's PayCalc.Knockouts together. CanAdd
 * and CanUndo pick eligible players, and the button methods name that single player.
 * PlayerActionUndo compares entry and knockout counts before reversing anything.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_Knockout : PlayerTrackingAction
    {
        /// <summary>
        /// No show-flag name is passed, and TotalEntries is named as the limit.
        /// </summary>
        public PlayerTrackingAction_Knockout() : base(PlayerTrackingType.Knockout, "Player", "Knockouts", Color.DarkRed, nameof(XPayoutCalculatorModel.Knockouts), nameof(XPayoutCalculatorModel.TotalEntries), null, nameof(PlayerStatus.KnockoutCount))
        {
            PageTitleForAdd = "Knock Out a Player from Tournament";
            PageTitleForUndo = "Undo a Knockout";

            // Multi-select is off in both directions, so the button methods ignore batchSize.
            EnableMultiSelectForAdd = false;
            EnableMultiSelectForUndo = false;
        }


        public override bool CanAdd(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanAdd)))
                return false;

            return playerStatus != null && playerStatus.IsInTournament;
        }


        public override bool CanUndo(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;

            // Only a player currently out of the tournament with at least one knockout can have a
            // knockout undone.
            return playerStatus != null && !playerStatus.IsInTournament && playerStatus.KnockoutCount > 0;
        }


        public override void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Single
            if (playerStatus != null && CanAdd(playerStatus))
            {
                buttonText = $"Knock Out " + playerStatus.GetShortScreenName() + $"\nFrom Tournament";
                return;
            }

            buttonText = $"Knock Out Player\nFrom Tournament";
            buttonEnabled = false;
        }


        public override void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Single
            if (playerStatus != null && CanUndo(playerStatus))
            {
                buttonText = $"Undo " + playerStatus.GetShortScreenName() + $" Knockout\n(Player Stays in Tournament)";
                return;
            }

            buttonText = $"Undo Player Knockout\n(Player Stays in Tournament)";
            buttonEnabled = false;
        }


        /// <summary>
        /// Asserts a non-null player, the game's CanAddKnockouts flag and a player still in the
        /// tournament, then raises both counters by one.
        /// </summary>
        protected override bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(gameStatus.CanAddKnockouts, nameof(gameStatus.CanAddKnockouts), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(playerStatus.IsInTournament, nameof(playerStatus) + "." + nameof(playerStatus.IsInTournament), nameof(PlayerActionAdd)))
                return false;

            playerStatus.KnockoutCount++;
            gameStatus.PayCalc.Knockouts++;
            return true;
        }


        protected override bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.CanUndoKnockouts, nameof(gameStatus.CanUndoKnockouts), nameof(PlayerActionUndo)))
                return false;

            // A knockout is undone only when knockouts have caught up with entries. With 2 entries
            // and 1 knockout the player still holds a live entry, so a message is shown and false
            // is returned.
            if (playerStatus.KnockoutCount == 0 || playerStatus.KnockoutCount < playerStatus.TotalEntryCount)
            {
                XMessageBox.ShowMessage("'" + playerStatus.GetShortScreenName() + "' has not been knocked-out of the Tournament!", "Undo Player Knockout");
                return false;
            }

            playerStatus.KnockoutCount--;
            // The player count has already dropped; a zero game total is only logged and the
            // method still returns true.
            if (gameStatus.PayCalc.Knockouts == 0)
                XLog.InternalError("Player/Stats mismatch for Knockouts!");
            else
                gameStatus.PayCalc.Knockouts--;
            return true;
        }
    }
}
