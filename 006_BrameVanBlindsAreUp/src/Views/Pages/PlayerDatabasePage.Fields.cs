/*
 * Holds the PlayerDatabasePage fields for its player details view and page layout table.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
	public partial class PlayerDatabasePage : BaseNavPage
	{
		XView _playerDetailsView;
		XTableLayoutView _pageLayout;
	}

}
