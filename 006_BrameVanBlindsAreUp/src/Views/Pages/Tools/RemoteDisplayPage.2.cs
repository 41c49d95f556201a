/*
 * Builds the scrolling Remote Display page with a single text item and a loading message. The
 * loading message is removed on a background thread when the page first appears.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;
using XLib.Views.Messaging;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
	public class RemoteDisplayPage : XPageBaseView
	{
		public RemoteDisplayPage(XPagesViewModel controlsViewModel)
			: base("RemoteDisplayPage", controlsViewModel)
		{
			Title = "Remote Display";

			_pageLayout = new XLinearLayoutView();
			_pageLayout.VerticalScrolling = true;
			_pageLayout.Add(Theme2.Text("TODO"));

			AddLoadingMessage(_pageLayout);
			ContentView = _pageLayout;
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			RemoveLoadingMessage(_pageLayout);
		}
	}
}
