/*
 * Defines the base for the seven tracking actions (player, knockout, rebuy, add-on, bounty, early
 * bird and extra), each a single shared instance listed in Actions. An action carries its tile
 * titles, text colour, and the names of the payout calculator properties that hold its current and
 * maximum values. Subclasses override the CanAdd and CanUndo checks, the button setup hooks, and
 * ActionAdd and ActionUndo. The defaults refuse every action and configure nothing. DoActionAdd
 * and DoActionUndo apply the hook to each player selected in a PlayerListView.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using XLib;
using XLib.Views;
using BrameVan.BlindsAreUp.Views.Players;

namespace BrameVan.BlindsAreUp.Models.Players; 

public abstract class PlayerTrackingAction 
{
	public readonly PlayerTrackingValue PlayerTrackingValue;
	public readonly String TileSingularTitle;
	public readonly String TilePluralTitle;
	public readonly Color ActionTextColor;

	/// <summary>
	/// These are property names, not values; the values themselves stay on the payout calculator.
	/// </summary>
	public readonly String PayCalcCurrentValuePropertyName;
	public readonly String PayCalcMaxValuePropertyName;

	public static readonly PlayerTrackingAction ActionPlayer = new PlayerTrackingAction_Player();
	public static readonly PlayerTrackingAction ActionKnockout = new PlayerTrackingAction_Knockout();
	public static readonly PlayerTrackingAction ActionRebuy = new PlayerTrackingAction_Rebuy();
	public static readonly PlayerTrackingAction ActionAddOn = new PlayerTrackingAction_AddOn();
	public static readonly PlayerTrackingAction ActionBounty = new PlayerTrackingAction_Bounty();
	public static readonly PlayerTrackingAction ActionEarlyBird = new PlayerTrackingAction_EarlyBird();
	public static readonly PlayerTrackingAction ActionExtra = new PlayerTrackingAction_Extra();

	/// <summary>
	/// Lists the same static instances declared above, in a fixed order.
	/// </summary>
	public static readonly PlayerTrackingAction[] Actions =
	[
		ActionPlayer,
		ActionKnockout,
		ActionRebuy,
		ActionAddOn,
		ActionBounty,
		ActionEarlyBird,
		ActionExtra,
	];

	//----------------------------------------------------------------------------
	protected PlayerTrackingAction(
		PlayerTrackingValue playerTrackingValue, 
		String tileSingularTitle, 
		String tilePluralTitle,
		Color actionTextColor,
		String payCalcCurrentValuePropertyName,
		String payCalcMaxValuePropertyName)
	{
		PlayerTrackingValue = playerTrackingValue;
		TileSingularTitle = tileSingularTitle;
		TilePluralTitle = tilePluralTitle;
		ActionTextColor = actionTextColor;
		PayCalcCurrentValuePropertyName = payCalcCurrentValuePropertyName;
		PayCalcMaxValuePropertyName = payCalcMaxValuePropertyName;

		// Multi-select starts on for both directions. A subclass constructor can turn it off
		// through the write-only protected setters.
		EnableMultiSelectForAdd = true;
		EnableMultiSelectForUndo = true;
	}
	
	//----------------------------------------------------------------------------
	protected bool EnableMultiSelectForAdd
	{
		set { _enableMultiSelectForAdd = value; }
	}
	protected bool EnableMultiSelectForUndo
	{
		set { _enableMultiSelectForUndo = value; }
	}

	//----------------------------------------------------------------------------
	public virtual bool CanAdd(Player player)										{ return false; }
	public virtual bool CanUndo(Player player)										{ return false; }

	public virtual void ConfigureForAdd(PlayerListView playerListView, XCustomButton2 actionButton)	{ }
	public virtual void ConfigureForUndo(PlayerListView playerListView, XCustomButton2 actionButton) { }

	public virtual void UpdateActionButtonForAdd(PlayerListView playerListView, XCustomButton2 actionButton) {}
	public virtual void UpdateActionButtonForUndo(PlayerListView playerListView, XCustomButton2 actionButton) {}

	public virtual bool ActionAdd(GameStatusModel gameStatus, Player player)
	{
		return false;
	}
	public virtual bool ActionUndo(GameStatusModel gameStatus, Player player)
	{
		return false;
	}

	//----------------------------------------------------------------------------
	public bool DoActionAdd(PlayerListView playerListView, GameStatusModel gameStatus)
	{
		// Every selected player is tried even after a failure. The result is false if any player
		// failed, and true when no player is selected.
		bool success = true;
		foreach (var player in GetSelectedPlayers(playerListView))
			if (!ActionAdd(gameStatus, player))
				success = false;
		return success;
	}
	public bool DoActionUndo(PlayerListView playerListView, GameStatusModel gameStatus)
	{
		bool success = true;
		foreach (var player in GetSelectedPlayers(playerListView))
			if (!ActionUndo(gameStatus, player))
				success = false;
		return success;
	}

	//----------------------------------------------------------------------------
	public static void ClearConfiguration(PlayerListView playerListView, XCustomButton2 actionButton)
	{
		playerListView.MultiSelectEnabled = false;
		// Leaves only the players whose entry is still in the tournament highlighted, and hides
		// the button.
		playerListView.HighlightItemsWhere(p => p.Player.PlayerEntry != null && p.Player.PlayerEntry.IsInTournament);
		actionButton.Visible = false;
	}

	//============================================================================
	// PRIVATE or PROTECTED
	//----------------------------------------------------------------------------
	protected List<Player> GetSelectedPlayers(PlayerListView playerListView)
	{
		List<Player> players;
		// In multi-select mode, a snapshot of the selection is used. Otherwise the list holds the
		// single selected player or is empty.
		if (playerListView.IsSelectingMultiple)
			players = playerListView.MultiSelectedPlayers.SafeCopy();
		else
		{
			players = new List<Player>();
			if (playerListView.SelectedPlayer != null)
				players.Add(playerListView.SelectedPlayer);
		}

		return players;
	}

	//----------------------------------------------------------------------------
	private bool _enableMultiSelectForAdd;
	private bool _enableMultiSelectForUndo;
}
