/*
 * Shows the running tourney's seating as a title row above a two-column seating browser, with a
 * button bar that leads to player tracking or seating configuration. The constructor hooks the
 * seating model's show-table request and sets up a two-row layout. That layout stays empty until
 * the first appearance builds the title section and the browser on the UI thread. Each appearance
 * can use page parameters to select a player or show a table, then hides the action buttons while
 * tentative seats remain. Browser events are passed to the seating page model or the seating
 * model, and table actions can move the browser to the table that comes back.
 */
using System;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Seating.Views.Browser;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney
{
    /// <summary>
    /// Page that shows the seating of the running tourney: tables, seats and players.
    /// </summary>
    public class RunSeatingPage : BaseNavPage
    {
        /// <summary>
        /// Seating model taken from the blinds model; its RequestShowTable event, next free seat
        /// and tentative-seat state decide what this page shows.
        /// </summary>
        readonly SeatingModel _seating;
        readonly SeatingPageModel _seatingPageModel;
        readonly XTableLayoutView _pageLayout;
        XCustomButton2 _btnPlayers, _btnConfigSeating;
        SeatingBrowser2Col _seatingBrowser2Col;

        public RunSeatingPage(XPageViewType pageType, XPagesViewModel controlsVM) : base(pageType, controlsVM)
        {
            Title = "Seating";

            _seating = controlsVM.BlindsModel.Seating;
            
            // The browser is built later on the first appearance, so requests that arrive earlier
            // are dropped by the null check.
            _seating.RequestShowTable += async tableNum => { var browser = _seatingBrowser2Col; if (browser != null) await browser.ShowTable(tableNum); };

            _seatingPageModel = controlsVM.SeatingPageModel;

            _btnPlayers.BindVisibleTo(_seating, "SeatingEnabled");

            _pageLayout = new();
            // Row 0 holds the stats title and row 1 the seating browser; each row's height is set
            // again to the same value when its section is placed.
            _pageLayout.SetRowHeights(new float[] { -1, -2 });

            ContentView = _pageLayout;
        }

        /// <summary>
        /// Awaits inside this method finish before the visibility updates at its end, so the
        /// buttons change only after any player selection or table scroll is done.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            if (PageParams != null)
            {
                // Wait for the first time (and usually only the first time) this method is called. Then wait 100 milliseconds more before doing any work
                // This gives the _controlsVM.PagesVM time to restore any saved page managed input that was in progress (ie. a MessageBoxInput editor was open)
                // IMPORTANT: we use the reference to PageParams saved in this local variable because they will be reset when we try to access PageParams
                // later on.
                var pageParams = PageParams;
                // Passes 5 as the limit to the helper; the extra 100 ms delay is added only when
                // the helper returns true.
                if (await WaitForFirstAppearanceFinishedAsync(5))
                    await Task.Delay(100);

                // A player id wins over the random-seat flag and must be a positive boxed int; a
                // zero, a negative number or a value of another type falls through to the next
                // check.
                if (pageParams.TryGetValue("SelectByPlayerId", out object v) && v is int && (int)v > 0)
                {
                    int playerId = (int)v;
                    await _seatingBrowser2Col.SelectPlayer(playerId);
                }
                else if (pageParams.TryGetValue("SelectCurrentRandomSeat", out object v2) && v2 is bool)
                {
                    bool selectCurrentRandomSeat=(bool)v2;
                    if (selectCurrentRandomSeat)
                    {
                        // Select the table of the current seat, or the first table
                        if (_seating.NextFreeSeat != null && _seating.NextFreeSeat.Seat.IsSeat)
                        {
                            // The table number is taken from the next free seat only when that
                            // entry is a real seat; otherwise table 1 is shown.
                            await _seatingBrowser2Col.ShowTable(_seating.NextFreeSeat.Seat.TableNum);
                        }
                        else
                        {
                            await _seatingBrowser2Col.ShowTable(1);
                        }
                    }
                }
            }

            // While any tentative seats remain, the players button, the config button and the
            // browser's table/player action buttons are hidden; a later appearance shows them
            // again once none are left.
            var doneEntering = !_seating.HasTentativeSeats;

            // The browser is null until the first-appearance sections are built, so the setting is
            // skipped before then.
            if (_seatingBrowser2Col != null)
            _seatingBrowser2Col.ShowTableAndPlayerActionButtons = doneEntering;
            _btnPlayers.Visible = doneEntering;
            _btnConfigSeating.Visible = doneEntering;
        }

        /// <summary>
        /// Runs off the UI thread but builds each section on it, waiting for each one, so the title
        /// row is placed before the browser.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            RunOnUIThreadAndWait(AddSection_SeatingStatsTitle);
            RunOnUIThreadAndWait(AddSection_SeatingList);
        }

        protected override void InitButtonBarButtons()
        {
            _btnPlayers = NewPlayerTrackingButton(allowSelectTrackingMode: false);
            _btnPlayers.GoneWhenNotVisible = false; // Space of button to remain vacant when not visible
            _btnPlayers.Click += (s, e) => GoToPlayersPage();
            ButtonBar.AddButton(_btnPlayers);

            ButtonBar.AddEmptySpace();
            _btnConfigSeating = ButtonBar.AddImageButton("Config\nSeating", "Images.SeatingSetUp.png", OnConfigSeatingButtonClicked);

            ButtonBar.AddEmptySpace();
            ButtonBar.AddEmptyNarrowSpace();
        }

        /// <summary>
        /// With a player, clears this page's navigation and opens player tracking with
        /// "SelectByPlayerId" set to that player. Without one (the button-bar click), it reuses the
        /// back stack when the players page is the previous page, and otherwise opens player
        /// tracking as a new navigation.
        /// </summary>
        void GoToPlayersPage(PlayerStatus playerStatus = null)
        {
            if (playerStatus != null)
            {
                ControlsViewModel.ClearNavigationForPage(XPageViewType.RunSeating);
                
                Dictionary<string, object> pageParams = new Dictionary<string, object>();
                pageParams["SelectByPlayerId"] = playerStatus.PlayerId;

                ControlsViewModel.NavigateToPlayerTrackingPage(pageParams);
            }
            else
            {
                if (ControlsViewModel.GetNavigateBackPage() == XPageViewType.TourneyPlayersPage)
                    ControlsViewModel.NavigateBack();
                else
                {
                    ControlsViewModel.ClearNavigationForPage(XPageViewType.RunSeating);
                    ControlsViewModel.NavigateToPlayerTrackingPage();
                }
            }
        }

        /// <summary>
        /// Flips the reserved flag on the clicked seat first and notifies the seating model
        /// afterwards, so the model sees the new value.
        /// </summary>
        private void OnSeatNumClicked(SeatStatus seatStatus)
        {
            // Toggle the reserved seat
            seatStatus.IsReservedSeat = !seatStatus.IsReservedSeat;

            // Notify the seating model
            _seating.OnReservedSeatChanged(seatStatus);
        }

        private async Task OnUnseatedActionButtonClicked()
        {
            await _seatingPageModel.OnUnseatedActionButtonClicked();
        }

        /// <summary>
        /// The page model returns the table to bring into view, or -1 when the browser should stay
        /// where it is.
        /// </summary>
        private async Task OnTableActionButtonClicked(BrameVan.BlindsAreUp.Features.Seating.Models.TableStatus t)
        {
            int tableNum = await _seatingPageModel.OnTableActionButtonClicked(t);
            if (tableNum != -1)
                await _seatingBrowser2Col.ShowTable(tableNum);
        }

        void OnConfigSeatingButtonClicked()
        {
            // Clears this page's navigation entries before opening seating configuration.
            ControlsViewModel.ClearNavigationForPage(PageViewType);
            ControlsViewModel.NavigateTo(XPageViewType.ConfigSeating);
        }

        /// <summary>
        /// Builds the title row: a bold, single-line label bound to the page model's stats text, so
        /// it follows every change to that property. It is wrapped in a full-width themed section
        /// and placed in layout row 0.
        /// </summary>
        void AddSection_SeatingStatsTitle()
        {
            XAutoSizeTextView lblNew = new();
            lblNew.MaxFontSize = DefaultFontSize * 0.9f;
            lblNew.ForeColor = Theme.ExpandableTitleTextColor;
            lblNew.BoldFont = true;
            lblNew.Padding = new XThickness(12, 6, 6, 6);
            lblNew.TextAlign = XContentAlignment.MiddleCenter;
            lblNew.WordWrap = false;

            lblNew.BindTextTo(_seatingPageModel, nameof(_seatingPageModel.SeatingStatsTitleText));

            XTableLayoutView section = new XTableLayoutView();
            section.WidthFillParent = true;
            section.BackColor = Theme.ExpandableTitleBackColor;
            section.Margins = new XThickness(0, 0, 0, 6);

            section.SetCellView(0, 0, lblNew);
            section.SetColumnWidths(new float[] { -2 });

            _pageLayout.SetCellView(0, 0, section);
            _pageLayout.SetRowHeight(0, -1);
        }

        /// <summary>
        /// Creates the browser with unseated players, reserved-seat selection and table/player
        /// action buttons turned on, and places it in layout row 1. Once this field is set, the
        /// RequestShowTable handler and OnAppearing start using the browser.
        /// </summary>
        void AddSection_SeatingList()
        {
            _seatingBrowser2Col = new SeatingBrowser2Col(BlindsModel.Seating, SeatingBrowser2Col.Mode.ShowUnseated | SeatingBrowser2Col.Mode.SelectReservedSeats | SeatingBrowser2Col.Mode.EnableTableAndPlayerActionButtons);
            _seatingBrowser2Col.HeightFillParent = true;
            _seatingBrowser2Col.WidthFillParent = true;
            _seatingBrowser2Col.Padding = new XThickness(5, 0);
            _seatingBrowser2Col.EnsureSomethingIsSelectedDelayed();
            _seatingBrowser2Col.UnseatedActionButtonClicked += OnUnseatedActionButtonClicked;
            _seatingBrowser2Col.TableActionButtonClicked += OnTableActionButtonClicked;
            // This path passes the player from the browser, so GoToPlayersPage takes its branch
            // that selects that player.
            _seatingBrowser2Col.GoToPlayerButtonClicked += GoToPlayersPage;
            _seatingBrowser2Col.SeatNumClicked += OnSeatNumClicked; 

            _pageLayout.SetCellView(1, 0, _seatingBrowser2Col); _pageLayout.SetRowHeight(1, -2);
        }
    }
}
