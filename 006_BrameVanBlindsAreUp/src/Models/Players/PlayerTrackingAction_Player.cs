/*
 * Implements the player-entry action. Adding enters a player into the tournament, creating their
 * entry the first time, and undoing withdraws one entry. Both directions enable multi-select with
 * checkboxes on eligible rows. Each successful add or undo moves the entry's EntryCount and the
 * pay calculator's Players total by one together.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Views.Players;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_Player : PlayerTrackingAction
	{
		public PlayerTrackingAction_Player()
			: base(PlayerTrackingValue.Player, "Player", "Entries", Color.Green, "Players", "MaxPlayers")
		{
		}

	#region Overrides

		public override bool CanAdd(Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			// A player without an entry has never entered. A player who has an entry but is no
			// longer in the tournament can also be entered again.
			return (player.PlayerEntry == null || !player.PlayerEntry.IsInTournament);
		}

		public override bool CanUndo(Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			return (player.PlayerEntry != null && player.PlayerEntry.IsInTournament);
		}

		public override void ConfigureForAdd(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			playerListView.MultiSelectEnabled = true;
			playerListView.HighlightAndShowCheckboxesWhere(item => CanAdd(item.Player));

			actionButton.Visible = true;
			actionButton.ForeColor = ActionTextColor;
			UpdateActionButtonForAdd(playerListView, actionButton);
		}

		public override void UpdateActionButtonForAdd(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			int n = playerListView.MultiSelectedPlayers.Count;
			Player player = playerListView.SelectedPlayer;

			bool enabled = true;
			// Checked players take priority over the single selection. Any checked count enables
			// the button, even if the highlighted player is ineligible; for example, 3 checked
			// gives "Add 3 Players".
			if (n == 1)
			{
				actionButton.Text = "Add 1 Player\nTo Tourney";
			}
			else if (n > 1)
			{
				actionButton.Text = string.Format("Add {0} Players\nTo Tourney", n);
			}
			else if (player != null && CanAdd(player))
			{
				actionButton.Text = "Add " + player.Nickname + "\nTo Tourney";
			}
			else
			{
				actionButton.Text = "Add Selected Player\nTo Tourney";
				enabled = false;
			}

			actionButton.Enabled = enabled;
		}

		public override void ConfigureForUndo(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			playerListView.MultiSelectEnabled = true;
			playerListView.HighlightAndShowCheckboxesWhere(item => CanUndo(item.Player));

			actionButton.Visible = true;
			UpdateActionButtonForUndo(playerListView, actionButton);
		}

		public override void UpdateActionButtonForUndo(PlayerListView playerListView, XCustomButton2 actionButton)
		{
			bool enabled = true;
			// Unlike the add button, this text ignores checked players and uses only the single
			// selection.
			if (playerListView.SelectedPlayer != null && CanUndo(playerListView.SelectedPlayer))
			{
				actionButton.Text = "Remove " + playerListView.SelectedPlayer.Nickname + "\nFrom Tourney";
			}
			else
			{
				actionButton.Text = "Remove Player\nFrom Tourney";
				enabled = false;
			}

			actionButton.Enabled = enabled;
		}

		public override bool ActionAdd(GameStatusModel gameStatus, Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			if (!XLog.Assert(gameStatus.CanAddPlayers, "CanAddPlayers"))
				return false;

			var entry = player.PlayerEntry;
			// The entry is created and attached to the player before the in-tournament check, so
			// it stays attached even if the add is then refused.
			if (entry == null)
				player.PlayerEntry = entry = new PlayerEntry(player, gameStatus);

			// A player counts as in while entries exceed knockouts. EntryCount 2 with
			// KnockoutCount 1 is refused; 1 with 1 allows another entry, raising EntryCount to 2.
			if (entry.EntryCount > entry.KnockoutCount)
			{
				XMessageBox.ShowMessage("'" + player.Nickname + "' is already in the Tournament!", "Add Player");
				return false;
			}

			++entry.EntryCount;
			// TourneyPlayers holds each player once, however many times that player enters.
			if (!gameStatus.TourneyPlayers.Contains(player))
				gameStatus.TourneyPlayers.Add(player);
			++gameStatus.PayCalc.Players;

			return true;
		}

		public override bool ActionUndo(GameStatusModel gameStatus, Player player)
		{
			if (!XLog.AssertArgumentNotNull(player, "player"))
				return false;

			if (!XLog.Assert(gameStatus.CanUndoPlayers, "CanUndoPlayers"))
				return false;

			if (!XLog.Assert(gameStatus.PayCalc.Players > 0, "PayCalc.Players > 0"))
				return false;

			var entry = player.PlayerEntry;
			// Undo needs entries to exceed knockouts; a player with no entry or with equal counts
			// is reported as not in the tournament.
			if (entry == null || entry.EntryCount <= entry.KnockoutCount)
			{
				XMessageBox.ShowMessage("'" + player.Nickname + "' is not in the Tournament!", "Undo Player Entry");
				return false;
			}

			// Only the counts drop; the player keeps the entry object and stays in TourneyPlayers.
			--entry.EntryCount;
			if (gameStatus.PayCalc.Players == 0)
				XLog.InternalError("Player/Stats mismatch for Players!");
			else
				--gameStatus.PayCalc.Players;

			return true;
		}

		#endregion Overrides
	}
}
