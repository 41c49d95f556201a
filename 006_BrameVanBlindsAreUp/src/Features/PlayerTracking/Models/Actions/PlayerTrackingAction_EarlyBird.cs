/*
 * Defines the early-bird action, a one-time flag per player (ReceivedEarlyBirdBonusChips) kept in
 * step with the game's PayCalc.EarlyBirds count. CanAdd and CanUndo decide which players the add
 * and undo pages may pick, the button methods build the text, and the PlayerAction methods flip
 * the flag and move the count together.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_EarlyBird : PlayerTrackingAction
    {
        /// <summary>
        /// MaxPlayers is passed as the limit name, the same limit the player action checks before
        /// auto-adding early birds.
        /// </summary>
        public PlayerTrackingAction_EarlyBird() : base(PlayerTrackingType.EarlyBird, "Early Bird", "Early Birds", Color.Green, nameof(XPayoutCalculatorModel.EarlyBirds), nameof(XPayoutCalculatorModel.MaxPlayers), nameof(GameStatusModel.ShowEarlyBirds), nameof(PlayerStatus.ReceivedEarlyBirdBonusChips))
        {
            PageTitleForAdd = "Give Early Birds";
            PageTitleForUndo = "Remove Early Birds";

            EnableMultiSelectForAdd = true;
            EnableMultiSelectForUndo = true;
        }


        public override bool CanAdd(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanAdd)))
                return false;

            // Only a player in the tournament who has never been knocked out and has not yet had
            // the bonus qualifies; a player with KnockoutCount 1 who is back in the tournament
            // gets false.
            return playerStatus != null && playerStatus.IsInTournament && playerStatus.KnockoutCount == 0 && !playerStatus.ReceivedEarlyBirdBonusChips;
        }


        public override bool CanUndo(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;

            // Undo depends only on the flag, not on whether the player is still in the tournament.
            return playerStatus != null && playerStatus.ReceivedEarlyBirdBonusChips;
        }


        /// <summary>
        /// A batchSize of 1 or more gives batch text and an enabled button, so 2 gives "2
        /// Players\nget Early Bird". Otherwise the single player's name is shown, and the button is
        /// disabled when there is no player or CanAdd refuses.
        /// </summary>
        public override void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"1 Player\ngets Early Bird";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"{batchSize} Players\nget Early Bird";
                return;
            }

            // Single
            if (playerStatus != null && CanAdd(playerStatus))
            {
                buttonText = playerStatus.GetShortScreenName() + $"\ngets Early Bird";
                return;
            }

            buttonText = $"Player\ngets Early Bird";
            buttonEnabled = false;
        }


        public override void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"Remove Early Bird\nfrom 1 Player";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"Remove Early Bird\nfrom {batchSize} Players";
                return;
            }

            // Single
            if (playerStatus != null && CanUndo(playerStatus))
            {
                buttonText = $"Remove Early Bird\nfrom " + playerStatus.GetShortScreenName();
                return;
            }

            buttonText = $"Remove Early Bird\nfrom Player";
            buttonEnabled = false;
        }


        protected override bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(playerStatus.IsInTournament, nameof(playerStatus) + "." + nameof(playerStatus.IsInTournament), nameof(PlayerActionAdd)))
                return false;

            // A player who already has the bonus is logged as a mismatch and the count is not
            // raised a second time; the call still returns true.
            if (playerStatus.ReceivedEarlyBirdBonusChips)
                XLog.InternalError("Player/Stats mismatch for Early Birds!");
            else
            {
                playerStatus.ReceivedEarlyBirdBonusChips = true;
                gameStatus.PayCalc.EarlyBirds++;
            }
            return true;
        }


        protected override bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.CanUndoEarlyBirds, nameof(gameStatus.CanUndoEarlyBirds), nameof(PlayerActionUndo)))
                return false;

            // Either a cleared flag or a zero game count logs a mismatch and leaves both
            // unchanged, so the count never drops below 0.
            if (!playerStatus.ReceivedEarlyBirdBonusChips || gameStatus.PayCalc.EarlyBirds == 0)
                XLog.InternalError("Player/Stats mismatch for Early Birds!");
            else
            {
                playerStatus.ReceivedEarlyBirdBonusChips = false;
                gameStatus.PayCalc.EarlyBirds--;
            }
            return true;
        }
    }
}
