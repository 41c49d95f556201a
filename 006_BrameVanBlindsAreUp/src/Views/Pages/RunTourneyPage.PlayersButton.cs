/*
 * Builds the run-tourney page's players button and routes its clicks. Its icon and label follow
 * the player-tracking mode. A click goes to the tourney players page when tracking uses the
 * database, and to the status numbers page otherwise. The mode is checked again at click time, so
 * the destination always agrees with the current label. The page also asks for a fresh layout each
 * time it appears.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.RunTourney.Controls;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class RunTourneyPage : BaseNavPage
    {

#region Ctor


        #endregion

        #region Overrides 

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Requested after the base class has handled the appearance, so the page is laid out
            // again every time it is shown.
            RequiresLayout();
        } // OnAppearing

#endregion

#region Tourney Panel

#endregion
#region Timer Controls

#endregion
#region Buttons

        #endregion

        #region Players Button

        private XCustomButton2 CreatePlayersButton()
        {
            var btnPlayers = NewScreenButtonSlim(
                XPageViewType.None, "Tourney\nPlayers", true);
            btnPlayers.ImagePadding = btnPlayers.ImagePadding.WithLeftSetTo(3).WithRightSetTo(3);
            btnPlayers.SetImageTextSizeRatios(30, 40); 

            // Runs at once to set the image and label; they then follow the tracking mode.
            // With the database the button says "Tourney Players", otherwise "Tourney Status".
            BindAndRunNow(BlindsModel, nameof(BlindsModel.PlayerTrackingMode), () =>
            {
                if (BlindsModel.PlayerTrackingUsesDatabase)
                {
                    btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayersInTourney.png");
                    btnPlayers.Text = "Tourney\nPlayers";
                } // if..
                else
                {
                    btnPlayers.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, "Images.PlayerNumbers.png");
                    btnPlayers.Text = "Tourney\nStatus";
                } // else..

            });

            // The handler only forwards to the public method, so other code can trigger the same
            // navigation without a click.
            btnPlayers.Click += (object s, XViewUIEventArgs e) =>
            {
                OnPlayersButtonClicked();
            };

            return btnPlayers;
        } // CreatePlayersButton

        public void OnPlayersButtonClicked()
        {
            // Navigation is pushed onto the UI thread, so callers outside a click handler can use
            // it too.
            XObject.RunOnUIThread(() => 
            {
                if (BlindsModel.PlayerTrackingUsesDatabase)
                {
                    // Called before NavigateTo, so the page model is prepared before the players
                    // page is shown.
                    ControlsViewModel.TourneyPlayersPageModel.NeedConfigureForAllActions();
                    ControlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, true);
                } // if..
                else
                {
                    ControlsViewModel.NavigateTo(XPageViewType.TourneyStatusNumbersPage, true);
                } // else..
            });
        } // OnPlayersButtonClicked

#endregion
#region Money, Payouts, Prizes Button

#endregion
#region Connection Mode Button
        #endregion

        #region Fields

        readonly RunTourneyPageModel _runTourneyPageModel;

        #endregion
    } // class RunTourneyPage
} // namespace
