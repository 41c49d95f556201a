/*
 * Defines the entry action, which adds players to the tournament or removes their latest entry.
 * PlayerActionAdd and PlayerActionUndo treat a player as in the tournament while TotalEntryCount
 * exceeds KnockoutCount, and use that test before calling AddEntry or RemoveEntry and moving
 * PayCalc.Players with it. When only numbers are counted, the numbers-only overrides also add or
 * remove an early bird with each player before the tournament starts, if early birds are set to be
 * added automatically.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_Player : PlayerTrackingAction
    {
        /// <summary>
        /// EntryCount is the per-player member named to the base and MaxPlayers the limit; null is
        /// passed for the show flag.
        /// </summary>
        public PlayerTrackingAction_Player() : base(PlayerTrackingType.Player, "Player", "Entries", Color.Green, nameof(XPayoutCalculatorModel.Players), nameof(XPayoutCalculatorModel.MaxPlayers), null, nameof(PlayerStatus.EntryCount))
        {
            PageTitleForAdd = "Add Players to Tournament";
            PageTitleForUndo = "Undo Player Entry";

            EnableMultiSelectForAdd = true;
            EnableMultiSelectForUndo = true;
        }


        public override bool CanAdd(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanAdd)))
                return false;

            return !playerStatus.IsInTournament;
        }


        public override bool CanUndo(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;

            // When rebuys count as knockouts, a player can be removed here only if the latest
            // entry is an Entry or ReEntry; a latest entry that is a rebuy is left to the rebuy
            // action's CanUndo.
            return playerStatus.IsInTournament && (!playerStatus.RebuysAddKnockouts || playerStatus.LatestEntry.EntryType == PlayerEntryType.Entry || playerStatus.LatestEntry.EntryType == PlayerEntryType.ReEntry);
        }


        /// <summary>
        /// A positive batchSize gives batch text, so 5 gives "Add 5 Players\nTo Tournament".
        /// Otherwise the single player's name is used, and the button is disabled with no player or
        /// when CanAdd refuses.
        /// </summary>
        public override void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"Add 1 Player\nTo Tournament";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"Add {batchSize} Players\nTo Tournament";
                return;
            }

            // Single
            if (playerStatus != null && CanAdd(playerStatus))
            {
                buttonText = "Add " + playerStatus.GetShortScreenName() + $"\nTo Tournament";
                return;
            }

            buttonText = $"Add Player\nTo Tournament";
            buttonEnabled = false;
        }
        public override void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"Remove 1 Player\nFrom Tournament";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"Remove {batchSize} Players\nFrom Tournament";
                return;
            }

            // Single
            if (playerStatus != null && CanUndo(playerStatus))
            {
                buttonText = "Remove " + playerStatus.GetShortScreenName() + $"\nFrom Tournament";
                return;
            }

            buttonText = $"Remove Player\nFrom Tournament";
            buttonEnabled = false;
        }


        protected override bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(gameStatus.CanAddPlayers, nameof(gameStatus.CanAddPlayers), nameof(PlayerActionAdd)))
                return false;

            // A player with 1 entry and 0 knockouts is already in, so a message is shown and false
            // returned; with 1 entry and 1 knockout a new entry is added.
            if (playerStatus.TotalEntryCount > playerStatus.KnockoutCount)
            {
                XMessageBox.ShowMessage("'" + playerStatus.GetShortScreenName() + "' is already in the Tournament!", "Add Player");
                return false;
            }

            playerStatus.AddEntry(eventTime);
            gameStatus.PayCalc.Players++;
            return true;
        }


        protected override bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.CanUndoPlayers, nameof(gameStatus.CanUndoPlayers), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.PayCalc.Players > 0, nameof(gameStatus.PayCalc) + "." + nameof(gameStatus.PayCalc.Players) + " > 0", nameof(PlayerActionUndo)))
                return false;

            // This is the reverse test: with equal entry and knockout counts, for example 2 and 2,
            // there is no live entry to remove.
            if (playerStatus.TotalEntryCount <= playerStatus.KnockoutCount)
            {
                XMessageBox.ShowMessage("'" + playerStatus.GetShortScreenName() + "' is not in the Tournament!", "Undo Player Entry");
                return false;
            }

            playerStatus.RemoveEntry();
            // PayCalc.Players was asserted above 0, so it is normally lowered here; a zero is only
            // logged.
            if (gameStatus.PayCalc.Players == 0)
                XLog.InternalError("Player/Stats mismatch for Players!");
            else
                gameStatus.PayCalc.Players--;
            return true;
        }


        protected override bool NumbersOnlyActionAdd(GameStatusModel gameStatus)
        {
            bool result = base.NumbersOnlyActionAdd(gameStatus);
            // The early bird is added only after the base add succeeds, and only while the count
            // is below MaxPlayers. With MaxPlayers 10 and 10 early birds, the player is still
            // counted but no early bird is added.
            if (result && gameStatus.ShowEarlyBirds && gameStatus.StackSizes.EarlyBirdAutoAdd && !gameStatus.TournamentStarted && gameStatus.PayCalc.EarlyBirds < gameStatus.PayCalc.MaxPlayers)
                gameStatus.PayCalc.EarlyBirds++;
            return result;
        }


        protected override bool NumbersOnlyActionUndo(GameStatusModel gameStatus)
        {
            bool result = base.NumbersOnlyActionUndo(gameStatus);
            // Mirrors the add: an early bird is removed with the player only before the tournament
            // starts, and never below 0.
            if (result && gameStatus.ShowEarlyBirds && gameStatus.StackSizes.EarlyBirdAutoAdd && !gameStatus.TournamentStarted && gameStatus.PayCalc.EarlyBirds > 0)
                gameStatus.PayCalc.EarlyBirds--;
            return result;
        }
    }
}
