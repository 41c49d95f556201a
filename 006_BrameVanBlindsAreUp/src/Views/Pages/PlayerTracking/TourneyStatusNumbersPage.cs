/*
 * Declares a page that reuses TourneyStatusPage unchanged, passing its page type and pages view
 * model straight to the base constructor.
 */
using XLib;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Features.Seating.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.PlayerTracking;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking;

public class TourneyStatusNumbersPage : TourneyStatusPage
{
    public TourneyStatusNumbersPage (XPageViewType pageViewType, XPagesViewModel controlsViewModel) : 
        base (pageViewType, controlsViewModel)
    { 
    }
}
