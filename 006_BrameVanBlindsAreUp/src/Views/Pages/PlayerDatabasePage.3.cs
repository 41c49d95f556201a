using BrameVan.BlindsAreUp.Models.Players;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Players;
using XLib;
using XLib.Views;
using static BrameVan.BlindsAreUp.App;

namespace BrameVan.BlindsAreUp.Views.Pages
{
	/// <summary>
	/// Shows the tournament's saved players in a list beside a details area.
	/// </summary>
	public class PlayerDatabasePage : BaseNavPage
	{
		PlayerDatabase _playerDatabase;
		PlayerListView _playerListView;
		XView _playerDetailsView;
		XTableLayoutView _pageLayout;

		public PlayerDatabasePage(XPagesViewModel controlsViewModel) : base("PlayerDatabasePage", controlsViewModel)
		{
			Title = "Player Database";
			
			// Nothing is built when the players feature is off; the page then has only a title and
			// no content.
			if (!XLog.Assert(EnablePlayersFeature)) return;
			
			_playerDatabase = BlindsModel.PlayerDatabase;
			_playerListView = new PlayerListView(_playerDatabase, false);
			_playerDetailsView = new XTextView("TODO: Selected Player Details");
			_pageLayout = new XTableLayoutView();
			_pageLayout.SetCellView(0, 0, _playerListView);
			_pageLayout.SetCellView(0, 1, _playerDetailsView);
			// List and details each take half the width.
			_pageLayout.SetColumnWidths(50, 50);

			ContentView = _pageLayout;
		}
	}

}
