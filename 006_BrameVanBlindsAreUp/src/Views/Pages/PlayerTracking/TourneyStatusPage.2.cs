/*
 * Builds the tournament status page: a vertically scrolling table layout whose only cell holds a
 * summary view built from the blinds model.
 */
using XLib;
using XLib.Views;
using XLib.Views.Table;
using BrameVan.BlindsAreUp.Views.Display;
using XLib.Drawing;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking
{
  using Specialized;
  using Features.PlayerTracking.Views.Status;

  public partial class TourneyStatusPage : XPageBaseView
  {
    /// <summary>
    /// Uses a fixed default page name and passes the view model through.
    /// </summary>
    public TourneyStatusPage(XPagesViewModel controlsViewModel) : this("TourneyStatusPage", controlsViewModel)
    {
    }

    public TourneyStatusPage(string name, XPagesViewModel controlsViewModel) : base(name, controlsViewModel)
    {

      _pageLayout = new XTableLayoutView();

      Title = "Tournament Status";
      _tourneyStatusSummaryView = new TourneyStatusSummaryView( controlsViewModel.BlindsModel);
      _tourneyStatusSummaryView.Margins = new XLib.Drawing.XThickness(0, 18, 0, 0);
      // The summary sits in cell (0, 0), aligned top-centre below its 18-unit top margin.
      _pageLayout.SetCellView(0, 0, _tourneyStatusSummaryView, XLib.XContentAlignment.TopCenter);

      _pageLayout.VerticalScrolling = true;

      ContentView = _pageLayout;

    }

    public override void OnAppearing()
    {
      base.OnAppearing();

      // Refreshes after the base appearance logic, so the summary is updated on every appearance.
      _tourneyStatusSummaryView.Refresh();
    }
  }
}
