/*
 * Season settings page: a scrolling list whose title follows the page model's PageTitle. Its
 * sections, the season name editor and the points system view, are built the first time the page
 * appears, and both bind to properties of the SeasonSettingsPageModel taken from the view model.
 */
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using BrameVan.BlindsAreUp.Features.League.Views.PointsSystem;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.League;

public class SeasonSettingsPage : BaseNavPage
{
	private readonly SeasonSettingsPageModel _pageModel;
	private XLinearLayoutView _pageLayout;

	public SeasonSettingsPage (XPageViewType viewType, XPagesViewModel viewModel)
		: base (viewType, viewModel)
    {
        _pageModel = viewModel.SeasonSettingsPageModel;

        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;

        // Sets the title now and again whenever PageTitle changes.
        BindAndRunNow(_pageModel, nameof(SeasonSettingsPageModel.PageTitle), () =>
        {
            Title = _pageModel.PageTitle;
        });

        ContentView = _pageLayout;
    }

    /// <summary>
    /// Adds a loading message, then the two sections through their builder methods, then the
    /// end-of-page marker.
    /// </summary>
    protected override void OnFirstAppearanceBackgroundThread()
    {
        AddLoadingMessage(_pageLayout);
        AddSection(_pageLayout, AddSection_SeasonName);
        AddSection(_pageLayout, AddSection_PointsSystem);
        AddEndOfPage(_pageLayout);
    }

    private void AddSection_SeasonName()
    {
        var editBox = Theme2.EditBox(_pageModel, nameof(_pageModel.EditSeasonName));

        _pageLayout.Add(Theme2.Heading("Season Name"));
        _pageLayout.Add(editBox);
    }

    private void AddSection_PointsSystem()
    {
        _pageLayout.Add(Theme2.HeadingDarkDivider("Points System", 12));

        var v = new PointsSystemView()
        {
            WidthFillParent = true,
        };
        v.BindToSource(nameof(SeasonSettingsPageModel.PointsSystem), _pageModel, nameof(_pageModel.PointsSystem));

        _pageLayout.Add(v);
    }
}
