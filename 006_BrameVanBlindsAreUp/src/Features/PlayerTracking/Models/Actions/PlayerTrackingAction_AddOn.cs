/*
 * Defines the add-on action for player tracking. It decides which players may get or lose an
 * add-on, builds the text and enabled state of the add and undo buttons, and applies each change
 * to both the player's AddOnCount and the game's PayCalc.AddOns counter. Button code calls CanAdd
 * or CanUndo, and the two PlayerAction methods move the per-player count and the game total
 * together, one step at a time.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_AddOn : PlayerTrackingAction
    {
        /// <summary>
        /// The nameof strings passed to the base name the same AddOns and AddOnCount members that
        /// PlayerActionAdd and PlayerActionUndo change, so renaming those members keeps the strings
        /// in step.
        /// </summary>
        public PlayerTrackingAction_AddOn() : base(PlayerTrackingType.AddOn, "Add-on", "Add-ons", Color.SeaGreen, nameof(XPayoutCalculatorModel.AddOns), nameof(XPayoutCalculatorModel.MaxTotalAddOns), nameof(GameStatusModel.ShowAddOns), nameof(PlayerStatus.AddOnCount))
        {
            PageTitleForAdd = "Give Add-ons";
            PageTitleForUndo = "Remove Add-ons";

            // Both add and undo accept several selected players at once, which is why the button
            // methods have batch wording.
            EnableMultiSelectForAdd = true;
            EnableMultiSelectForUndo = true;
        }


        public override bool CanAdd(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanAdd)))
                return false;

            // Any player still in the tournament can buy another add-on; nothing here limits the
            // count per player.
            return playerStatus != null && playerStatus.IsInTournament;
        }


        public override bool CanUndo(PlayerStatus playerStatus)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(CanUndo)))
                return false;

            return playerStatus != null && playerStatus.AddOnCount > 0;
        }


        /// <summary>
        /// A positive batchSize takes priority over playerStatus: batchSize 3 gives "3 Players\nbuy
        /// Add-on", enabled, even if playerStatus is null. With batchSize 0 or less the text names
        /// the single player, and the button is disabled when there is no player or CanAdd refuses.
        /// </summary>
        public override void ActionButtonPropertiesForAdd(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"1 Player\nbuys Add-on";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"{batchSize} Players\nbuy Add-on";
                return;
            }

            // Single
            if (playerStatus != null && CanAdd(playerStatus))
            {
                buttonText = playerStatus.GetShortScreenName() + $"\nbuys Add-on";
                return;
            }

            buttonText = $"Player\nbuys Add-on";
            buttonEnabled = false;
        }


        public override void ActionButtonPropertiesForUndo(PlayerStatus playerStatus, int batchSize, out string buttonText, out bool buttonEnabled)
        {
            // Buttons General
            buttonEnabled = true;

            // Batch
            if (batchSize == 1)
            {
                buttonText = $"Remove Add-on\nfrom 1 Player";
                return;
            }
            if (batchSize > 1)
            {
                buttonText = $"Remove Add-on\nfrom {batchSize} Players";
                return;
            }

            // Single
            if (playerStatus != null && CanUndo(playerStatus))
            {
                buttonText = "Remove Add-on\nfrom " + playerStatus.GetShortScreenName();
                return;
            }

            buttonText = $"Remove Add-on\nfrom Player";
            buttonEnabled = false;
        }


        /// <summary>
        /// Three asserts guard the change: a non-null player, the game-level CanAddAddOns flag and
        /// a player still in the tournament. Any failure returns false with nothing changed. On
        /// success both counters rise by one, so a player with 1 add-on and a game total of 5
        /// become 2 and 6.
        /// </summary>
        protected override bool PlayerActionAdd(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(gameStatus.CanAddAddOns, nameof(gameStatus.CanAddAddOns), nameof(PlayerActionAdd)))
                return false;
            if (!XLog.Assert(playerStatus.IsInTournament, nameof(playerStatus) + "." + nameof(playerStatus.IsInTournament), nameof(PlayerActionAdd)))
                return false;

            playerStatus.AddOnCount++;
            gameStatus.PayCalc.AddOns++;
            return true;
        }


        protected override bool PlayerActionUndo(GameStatusModel gameStatus, PlayerStatus playerStatus, DateTime eventTime)
        {
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(gameStatus.CanUndoAddOns, nameof(gameStatus.CanUndoAddOns), nameof(PlayerActionUndo)))
                return false;
            if (!XLog.Assert(playerStatus.AddOnCount > 0, nameof(playerStatus) + "." + nameof(playerStatus.AddOnCount) + " > 0", nameof(PlayerActionUndo)))
                return false;

            // The player's count drops first; if the game total is already 0, the mismatch is only
            // logged, the total stays at 0 and the method still returns true.
            playerStatus.AddOnCount--;
            if (gameStatus.PayCalc.AddOns == 0)
                XLog.InternalError("Player/Stats mismatch for AddOns!");
            else
                gameStatus.PayCalc.AddOns--;
            return true;
        }
    }
}
