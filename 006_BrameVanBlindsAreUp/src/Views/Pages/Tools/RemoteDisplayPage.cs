/*
 * Defines the Remote Display page: a scrolling layout that shows a loading message until its first
 * background appearance removes it.
 */
using BrameVan.BlindsAreUp.Models.TourneyClient;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class RemoteDisplayPage : XPageBaseView {

	private XLinearLayoutView _pageLayout;

	public RemoteDisplayPage(XPageViewType a, XPagesViewModel b) : base(a, b) {

		Title = "Remote Display";

		_pageLayout = new XLinearLayoutView() {
			VerticalScrolling = true
		};

		_pageLayout.Add(Theme2.Text("TODO"));

		AddLoadingMessage(_pageLayout);

		ContentView = _pageLayout;
	}

	/// <summary>
	/// Runs on the first appearance and only removes the loading message.
	/// </summary>
	protected override void OnFirstAppearanceBackgroundThread() {
		RemoveLoadingMessage(_pageLayout);
	}
}
