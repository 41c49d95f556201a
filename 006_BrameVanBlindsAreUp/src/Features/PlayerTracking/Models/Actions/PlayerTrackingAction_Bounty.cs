/*
 * Defines the bounty-chip action. It decides who may get or lose a bounty chip, builds the add and
 * undo button text, and moves the player's BountyChipCount together with the game's
 * PayCalc.BountiesUser counter. Several players can be handled in one batch in both directions.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_Bounty : PlayerTrackingAction
    {
        /// <summary>
        /// Colour, labels and the nameof strings for BountiesUser, MaxTotalBounties, ShowBounties
        /// and BountyChipCount go to the base; the first and last of these are the members changed
        /// below.
        /// </summary>
        public PlayerTrackingAction_Bounty() : base(PlayerTrackingType.Bounty, "Bounty", "Bounties", Color.DarkSlateBlue, nameof(XPayoutCalculatorModel.BountiesUser), nameof(XPayoutCalculatorModel.MaxTotalBounties), nameof(GameStatusModel.ShowBounties), nameof(PlayerStatus.BountyChipCount))
        {
            PageTitleForAdd = "Give Bounty Chips";
            PageTitleForUndo = "Remove Bounty Chips";

            EnableMultiSelectForAdd = true;
            EnableMultiSelectForUndo = true;
        }


        public override bool CanAdd(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanAdd)))
                return false;

            // Any player still in the tournament may receive another chip.
            return playerStatus != null && playerStatus.IsInTournament;
        }


        public override bool CanUndo(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;

            // Undo needs at least one chip on the player.
            return playerStatus != null && playerStatus.BountyChipCount > 0;
        }


        /// <summary>
        /// A positive batchSize wins: 1 gives the singular text, and 4 gives "4 Players\nget Bounty
        /// Chip". Otherwise the player's short screen name is used, or a generic disabled button
        /// when there is no player or CanAdd says no.
        /// </summary>
        public override void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"1 Player\ngets Bounty Chip";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"{batchSize} Players\nget Bounty Chip";
                return;
            }

            // Single
            if (playerStatus != null && CanAdd(playerStatus))
            {
                buttonText = playerStatus.GetShortScreenName() + $"\ngets Bounty Chip";
                return;
            }

            buttonText = $"Player\ngets Bounty Chip";
            buttonEnabled = false;
        }


        public override void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"Remove Bounty Chip\nfrom 1 Player";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"Remove Bounty Chip\nfrom {batchSize} Players";
                return;
            }

            // Single
            if (playerStatus != null && CanUndo(playerStatus))
            {
                buttonText = "Remove Bounty Chip\nfrom " + playerStatus.GetShortScreenName();
                return;
            }

            buttonText = $"Remove Bounty Chip\nfrom Player";
            buttonEnabled = false;
        }


        /// <summary>
        /// Checks only that the player is non-null and still in the tournament, then raises both
        /// counters by one and returns true.
        /// </summary>
        protected override bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(playerStatus.IsInTournament, nameof(playerStatus) + "." + nameof(playerStatus.IsInTournament), nameof(PlayerActionAdd)))
                return false;

            playerStatus.BountyChipCount++;
            gameStatus.PayCalc.BountiesUser++;
            return true;
        }


        protected override bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.CanUndoBountiesUser, nameof(gameStatus.CanUndoBountiesUser), nameof(PlayerActionUndo)))
                return false;

            // Both counters are checked before either changes, so on a mismatch neither is lowered
            // and the method still returns true; for example, a player with 0 chips and a game
            // total of 3 leaves both untouched.
            if (playerStatus.BountyChipCount == 0 || gameStatus.PayCalc.BountiesUser == 0)
                XLog.InternalError("Player/Stats mismatch for Bounty Chips!");
            else
            {
                playerStatus.BountyChipCount--;
                gameStatus.PayCalc.BountiesUser--;
            }
            return true;
        }
    }
}
