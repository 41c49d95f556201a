/*
 * Shows a page titled "Tournament Numbers" whose content is a single centred text in a table
 * layout. Its button bar holds one image button, which opens the player tracking mode dialog
 * through the view model, followed by an empty button space.
 */
using XLib;
using XLib.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney.SubPages
{
    public partial class TourneyNumbersPage : XPageBaseView
    {
        public TourneyNumbersPage(XPagesViewModel controlsViewModel)
            : base(viewId: "TourneyNumbersPage", controlsViewModel: controlsViewModel)
        {
            _pageLayout = new XTableLayoutView();

            this.Title = "Tournament Numbers";
            _pageLayout.SetCellView(0, 0, Theme2.CenterText("TODO: TourneyNumbersPage"));

            ContentView = _pageLayout;
        }

        protected override void InitButtonBarButtons()
        {
            var btnPlayers = ButtonBar.AddImageButton("Player Tracking Mode:\nNumber of Players", "Images.PlayerNumbers.png", ControlsViewModel.ShowPlayerTrackingModeDialog);
            btnPlayers.Padding = new XThickness(0, 0);
            btnPlayers.ImagePadding = new XThickness(6, 0);
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.SetButtonWidth(btnPlayers, -1);
        }
    }
}
