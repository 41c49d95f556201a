/*
 * Shows a PlayerListView for the given database inside a dialog with an OK button. SelectPlayer
 * waits for the dialog to close and returns the list's selection, or null when the dialog result
 * is false.
 */
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Players.Views
{
	public class SelectDatabasePlayerDialog
	{
		private PlayerDatabase _playerDatabase;
		private XDialogBox _dlg;
		private PlayerListView _playerListView;

		public SelectDatabasePlayerDialog(PlayerDatabase playerDatabase)
		{
			_playerDatabase = playerDatabase;
			_dlg = new XDialogBox();
			_dlg.Caption = "Select a Player";
			_dlg.DialogView = CreateDialogView();
			_dlg.DialogView.FillParent = true;
			_dlg.Buttons = XMessageBoxButtons.Ok;
		}

		private XView CreateDialogView()
		{
			_playerListView = new PlayerListView(_playerDatabase);
			// Sets the list's top margin and top padding to 1.
			_playerListView.Margins = _playerListView.Margins.WithTopSetTo(1);
			_playerListView.Padding = _playerListView.Padding.WithTopSetTo(1);

			return _playerListView;
		}

		public async Task<Player> SelectPlayer()
		{
			bool result = await _dlg.ShowAsync();
			if (result) {
				return _playerListView.SelectedPlayer;
			}
			return null;
		}
	}
}
