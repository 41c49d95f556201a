/*
 * Lists one PublishSeasonCardView per entry in the page model's PublishSeasonCardViewModels, with
 * the adapter creating the card views. The first appearance is held until the page model finishes
 * initialising.
 */
using BrameVan.BlindsAreUp.Features.PublishLeague.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.League
{
	public class PublishLeaguePage : BaseNavPage
	{
		private readonly PublishLeaguePageModel _publishLeaguePageModel;
		private XLinearLayoutView _pageLayout;
		private XLinearLayoutView _publishDataListView;
		private XListViewAdapter<Features.PublishLeague.ViewModels.PublishSeasonCardViewModel> _listViewAdapter;
		
		public PublishLeaguePage(XPageViewType pageType, XPagesViewModel viewModel)
			: base(pageType, viewModel)
		{
			Title = "Publish";
			
			_publishLeaguePageModel = viewModel.PublishLeaguePageModel;
			
			_pageLayout = new XLinearLayoutView();
			_pageLayout.VerticalScrolling = true;
			ContentView = _pageLayout;

			_publishDataListView = new XLinearLayoutView();
			// The card list does not scroll itself; the outer page layout provides the vertical
			// scrolling.
			_publishDataListView.VerticalScrolling = false;
			_publishDataListView.Padding = new XThickness(0, 6);

			_listViewAdapter = new XListViewAdapter<Features.PublishLeague.ViewModels.PublishSeasonCardViewModel>(
				_publishLeaguePageModel.PublishSeasonCardViewModels, _publishDataListView,
				(vm) =>
					new PublishSeasonCardView(vm)
			);

			_pageLayout.Add(_publishDataListView);
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			// Blocks this call until the page model's init task completes; an exception from that
			// task surfaces through Wait.
			_publishLeaguePageModel.WaitForInitAsync().Wait();
		}
	}
}
