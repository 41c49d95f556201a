/*
 * Shows a tournament status summary, built once from the blinds model, inside a vertically
 * scrolling table layout. The summary is refreshed each time the page appears.
 */
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;
using XLib;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking;

public partial class TourneyStatusPage : XPageBaseView
{
    TourneyStatusSummaryView _tourneyStatusSummaryView;
    XTableLayoutView _pageLayout = new XTableLayoutView();

    public TourneyStatusPage(XPageViewType pageType, XPagesViewModel pagesVM) : base(pageType, pagesVM)
    {
        Title = "Tournament Status";

        _tourneyStatusSummaryView = new TourneyStatusSummaryView(pagesVM.BlindsModel);
        _tourneyStatusSummaryView.Margins = new XThickness(0, 9, 0, 0);
        _pageLayout.SetCellView(0, 0, _tourneyStatusSummaryView, XContentAlignment.TopCenter);

        _pageLayout.VerticalScrolling = true;
        ContentView = _pageLayout; // Place layout in scroll view
    }
    public override void OnAppearing()
    {
        base.OnAppearing();
        // The summary view is created only once, in the constructor, so it is refreshed here each
        // time the page is shown.
        _tourneyStatusSummaryView.Refresh();
    }
}
