/*
 * Reuses the tourney status page under the name "TourneyNumbersPage" and puts one image button on
 * its button bar, which opens the player tracking mode dialog, followed by an empty button space.
 */
using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking
{
    public class TourneyNumbersPage : TourneyStatusPage
    {
        public TourneyNumbersPage(XPagesViewModel controlsViewModel) :
                                  base("TourneyNumbersPage"         , 
                                       controlsViewModel            )
        {
        }

        protected override void InitButtonBarButtons()
        {
            var playerModeButton = ButtonBar.AddImageButton
                                        ( title       : "Tracking\nMode" ,
                                          imageName   : "Images.PlayerNumbers.png" ,
                                          clickAction : ControlsViewModel.ShowPlayerTrackingModeDialog ,
                                          rightMargin : 1F);
            // The two-line title is capped at 80% of its usual maximum font size, and the side
            // padding becomes 3 on the left and 0 on the right.
            playerModeButton.MaxFontSize = playerModeButton.MaxFontSize * 0.8F;
            playerModeButton.Padding = playerModeButton.Padding.WithLeftSetTo(3).WithRightSetTo(0);
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.SetButtonWidth(playerModeButton, -1F);
        }
    }
}
