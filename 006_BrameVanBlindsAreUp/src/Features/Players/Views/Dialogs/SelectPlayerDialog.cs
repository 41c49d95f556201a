/*
 * Shows a modal picker that lists players and reports the one chosen. A single list view and
 * dialog are built once and reused; each ShowAsync call clears and repopulates the list and
 * preselects the current player. OK is enabled only while an item is selected, and is re-checked
 * on show, select and deselect. After OK, SelectedPlayer is read from the selected PlayerNameView.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Players.Views.Dialogs;

public class SelectPlayerDialog
{
	private XListView _playersListView;
	private XDialogBoxWithCustomOkButton _dlg;

	/// <summary>
	/// Copied into the dialog on each ShowAsync, so set it before calling.
	/// </summary>
	public string OkButtonText = "Select";

	
	public SelectPlayerDialog()
	{
		_playersListView = new XListView();
		_playersListView.Padding = _playersListView.Padding.WithTopSetTo(1); // Avoid triple border at top (with dialog box and listview)
		_playersListView.BackColor = Theme.ControlsBackColorDark;
		_playersListView.EnsureSelectedItemAlwaysInView = true;
		
		_dlg = new XDialogBoxWithCustomOkButton();
		_dlg.DialogView = _playersListView;
		_dlg.DialogView.FillParent = false; // needed for the dialog to correctly size itself around the view specified by DialogView

		_dlg.DialogShown += () => updateOkButtonState();
		_playersListView.ItemSelected += (s, e) => updateOkButtonState();
		_playersListView.ItemDeselected += (s, e) => updateOkButtonState();
	}

	
	public Player? SelectedPlayer { get; private set; }
	
	
	public async Task<bool> ShowAsync(string caption, List<Player> players, Player? currentlySelectedPlayer)
	{
		// Cleared first, so a failed or cancelled call leaves SelectedPlayer null.
		SelectedPlayer = null;
		
		if (!XLog.AssertArgumentNotNull(players, nameof(players), "ShowAsync")) return false;
		
		// Populate list view

		_playersListView.Clear();

		// Offered only when a player is currently set, so the user can clear it. This item is not
		// a PlayerNameView, so choosing it returns true with SelectedPlayer null.
		if (currentlySelectedPlayer is not null)
		{
			_playersListView.Add(CreateNoPlayerListItem());
		}

		foreach (var player in players)
		{
			var view = CreatePlayerListItem(player);
			_playersListView.Add(view);

			// If no list entry matches, nothing starts selected and OK stays disabled until the
			// user picks an entry.
			if (player == currentlySelectedPlayer)
			{
				_playersListView.SelectedItem = view;
			}
		}

		// Reached only when players is empty and no current player was passed, since the "(no
		// player)" entry otherwise makes the count at least 1.
		if (_playersListView.ChildViewCount == 0)
		{
			await XMessageBox.ShowMessageAsync("No players to select from!");
			return false;
		}

		// Show dialog

		_dlg.Caption = caption;
		_dlg.DialogView = _playersListView;
		_dlg.DialogView.FillParent = false; // needed for the dialog to correctly size itself around the view specified by DialogView
		_dlg.OkButtonText = OkButtonText;
		
		if (XPlatform.IsAndroid)
			_dlg.CancelButtonText = null;

		var r = await _dlg.ShowAsync();

		if (r)
		{
			var selectedPlayerView = _playersListView.SelectedItem as PlayerNameView;
			this.SelectedPlayer = selectedPlayerView?.PlayerObject as Player;
		}

		return r;
	}

	private XView CreateNoPlayerListItem()
	{
		var item = new XTextView("(no player)") { BoldFont = true, TextAlign = XContentAlignment.MiddleLeft, PaddingAll = 6 };
		item.Margins = item.Margins.WithBottomSetTo(2);
		return item;
	}

	private XView CreatePlayerListItem(Player player)
	{
		return new PlayerNameView(player)
		{
			Padding = new XThickness(6, 9, 0, 9),
		};
	}
	
	private void updateOkButtonState()
	{
		// Selection events fired while the list is being filled, before the dialog shows, are
		// ignored here; DialogShown re-evaluates the state once it is visible.
		if (_dlg is not null && _dlg.IsShowing)
		{
			var hasSelection = _playersListView.SelectedItem is not null;
			_dlg.OkButtonEnabled = hasSelection;
			if (hasSelection)
			{
				_dlg.FocusOkButton();
			}
		}
	}
}
