/*
 * Implements the knockout action. A player can be knocked out only while in the tournament, and a
 * knockout can be undone only once the player is out with at least one knockout recorded. The
 * configure methods turn off multi-select, highlight the eligible rows and then refresh the
 * button, whose text and enabled state follow the current selection. ActionAdd and ActionUndo move
 * the entry's KnockoutCount and the pay calculator's Knockouts total together.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Views.Players;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_Knockout : PlayerTrackingAction
	{
		public PlayerTrackingAction_Knockout()
			: base(PlayerTrackingValue.Knockout, "Player", "Knockouts", Color.DarkRed, "Knockouts", "Players")
		{
			// Knockouts act on one player at a time, so multi-select is off in both directions.
			this.EnableMultiSelectForAdd = false;
			this.EnableMultiSelectForUndo = false;
		}

	#region Overrides

		public override bool CanAdd(Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			return (player.PlayerEntry != null && player.PlayerEntry.IsInTournament);
		}

		public override bool CanUndo(Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			// Undo needs a player who is currently out and has a recorded knockout to reverse.
			return (player.PlayerEntry != null && !player.PlayerEntry.IsInTournament && player.PlayerEntry.KnockoutCount > 0);
		}

		public override void ConfigureForAdd(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			playerListView.MultiSelectEnabled = false;
			playerListView.HighlightItemsWhere(item => CanAdd(item.Player));

			actionButton.Visible = true;
			actionButton.ForeColor = ActionTextColor;
			UpdateActionButtonForAdd(playerListView, actionButton);
		}

		public override void UpdateActionButtonForAdd(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			var player = playerListView.SelectedPlayer;

			bool enabled = true;
			// When nothing eligible is selected, the button shows generic text and is disabled.
			if (player != null && CanAdd(playerListView.SelectedPlayer))
			{
				actionButton.Text = "Knockout " + player.Nickname + "\nFrom Tourney";
			}
			else
			{
				actionButton.Text = "Knockout Selected Player\nFrom Tourney";
				enabled = false;
			}

			actionButton.Enabled = enabled;
		}

		public override void ConfigureForUndo(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			playerListView.MultiSelectEnabled = false;
			playerListView.HighlightItemsWhere(item => CanUndo(item.Player));

			actionButton.Visible = true;
			UpdateActionButtonForUndo(playerListView, actionButton);
		}

		public override void UpdateActionButtonForUndo(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			var player = playerListView.SelectedPlayer;

			bool enabled = true;
			if (player != null && CanUndo(player))
			{
				actionButton.Text = "Undo Knockout " + player.Nickname + "\n";
			}
			else
			{
				actionButton.Text = "Undo a Player Knockout\n";
				enabled = false;
			}

			actionButton.Enabled = enabled;
		}

		public override bool ActionAdd(GameStatusModel gameStatus, Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			// Each step returns false on failure before anything is changed, so a refused knockout
			// leaves both counters untouched.
			if (!XLog.Assert(gameStatus.CanAddKnockouts, "CanAddKnockouts"))
				return false;

			var entry = player.PlayerEntry;
			if (!XLog.AssertNotNull(entry, "playerEntry"))
				return false;

			if (!XLog.Assert(entry.IsInTournament, "playerEntry.IsInTournament"))
				return false;

			// Both counters rise by one together, which keeps the per-entry counts and the game
			// total in step.
			++entry.KnockoutCount;
			++gameStatus.PayCalc.Knockouts;

			return true;
		}

		public override bool ActionUndo(GameStatusModel gameStatus, Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			if (!XLog.Assert(gameStatus.CanUndoKnockouts, "CanUndoKnockouts"))
				return false;

			var entry = player.PlayerEntry;
			if (!XLog.AssertNotNull(entry, "playerEntry"))
				return false;

			// Undo is refused when there are no knockouts, or fewer knockouts than entries (the
			// player is still in). For example, with EntryCount 2 and KnockoutCount 1 it is
			// refused; with 2 and 2 it proceeds and KnockoutCount drops to 1.
			if (entry.KnockoutCount == 0 || entry.KnockoutCount < entry.EntryCount)
			{
				XMessageBox.ShowMessage("'" + player.Nickname + "' has not been knocked-out of the Tournament!", "Undo Player Knockout");
				return false;
			}

			--entry.KnockoutCount;
			// The game total is never taken below zero. A zero here means the per-player and game
			// counts disagree; this is logged, and the entry's decrement above is kept.
			if (gameStatus.PayCalc.Knockouts == 0)
				XLog.InternalError("Player/Stats mismatch for Knockouts!");
			else
				--gameStatus.PayCalc.Knockouts;

			return true;
		}

		#endregion Overrides
	}
}
