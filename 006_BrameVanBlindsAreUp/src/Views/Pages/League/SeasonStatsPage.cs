/*
 * Lists one clickable panel per season stats report. Clicking a panel stores that report and the
 * current season in the league page model and navigates to the stats report page, which reads them
 * back from there.
 */
using System;
using BrameVan.BlindsAreUp.Features.League.Stats;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Dialogs;
using XLib.Net;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.League;

public class SeasonStatsPage : BaseNavPage
{
	private XLinearLayoutView _pageLayout;

	public SeasonStatsPage (XPageViewType viewType, XPagesViewModel viewModel)
		: base (viewType, viewModel)
    {
        Title = "Season Stats";

        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;

        ContentView = _pageLayout;
    }

    /// <summary>
    /// Each panel is added on the UI thread and awaited before the next, so the panels appear in
    /// the order of AllReports.
    /// </summary>
    protected override async void OnFirstAppearanceBackgroundThread()
    {
        foreach (var report in Features.League.Stats.Reports.StatsReportsForSeason.AllReports)
        {
            await RunOnUIThreadAsync(() => AddStatsButton(report));
        }
    }

    private void AddStatsButton(StatsReport report)
    {
        var v = new XTextPanel()
        {
            Title = report.GetTitle(null),
            Text = report.Description,
            ShowRightArrow = true,
            ClickAction = () => ShowStatsReport(report),
        };
        // Only the first panel added, while the layout is still empty, gets a top margin of 12.
        if (_pageLayout.ChildViewCount == 0)
        {
            v.Margins = v.Margins.WithTopSetTo(12);
        }

        _pageLayout.Add(v);
    }

    public void ShowStatsReport(StatsReport report)
    {       
        ControlsViewModel.LeaguePageModel.ConfigureStatsReportPage(report, ControlsViewModel.LeagueManager.CurrentSeason);
        ControlsViewModel.NavigateTo(XPageViewType.StatsReport);
    }
}
