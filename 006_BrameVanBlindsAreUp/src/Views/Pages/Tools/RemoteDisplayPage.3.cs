/*
 * Shows the Remote Display page, a scrolling layout holding one line of text and a loading message
 * that is removed when the page first appears, on a background thread.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class RemoteDisplayPage : XPageBaseView
    {
		public RemoteDisplayPage(XPagesViewModel controlsViewModel) : base("RemoteDisplayPage", controlsViewModel)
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
