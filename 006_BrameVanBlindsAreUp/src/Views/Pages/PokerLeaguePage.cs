/*
 * Shows the poker league as a season header above a pager with Summary, Standings and Games tabs,
 * all sharing the controller's LeaguePageModel. The pager's selected index is bound to the model's
 * SubPage. Each tab change stores the new tab as SelectedTabView and calls its OnAppearing, so the
 * page's own OnAppearing can forward to whichever tab is current. The "Add Game" button is
 * disabled while the asynchronous add flow runs and is always re-enabled when that flow ends.
 */
using System;



using XLib;
using XLib.Drawing;
using XLib.Views;


using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel;
using BrameVan.BlindsAreUp.Features.Seating.Views;

using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.Features.League.Views.PageViews;
using BrameVan.BlindsAreUp.Features.League.Views.Dialogs;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public class PokerLeaguePage : BaseNavPage
    {
        private LeaguePageModel _leaguePageModel;


        private XTableLayoutView _pageLayout;

        private XView _btnAddGame;





        public PokerLeaguePage(XPageViewType viewType, XPagesViewModel controlsViewModel) : base(viewType, controlsViewModel)
        {
            this.Title = "Poker League";
            _leaguePageModel = controlsViewModel.LeaguePageModel;

            _pageLayout = new XTableLayoutView();
            _pageLayout.SetCellView(0, 0, CreatePageHeader());
            _pageLayout.SetCellView(1, 0, CreateTabbedPages());

            _pageLayout.SetRowHeights(-1, -2);

            // update buttons when sub page changes
            Bind(_leaguePageModel, nameof(_leaguePageModel.SubPage), () => UpdateButtonBar());
            // Both bindings call the parameterless UpdateButtonBar, which always re-enables Add
            // Game.
            Bind(_leaguePageModel, nameof(_leaguePageModel.SelectedGame), () => UpdateButtonBar());

            this.ContentView = _pageLayout;
        }

        public override void OnAppearing()
        {

            base.OnAppearing();
            // The null check covers the case where SelectedTabView has not been set yet.
            SelectedTabView?.OnAppearing();

        }

        private XView CreatePageHeader()
        {
            var view = new LeagueSeasonHeaderView(BlindsModel.LeagueManager)
            {
                ManageClickedAction = () => {
                    _leaguePageModel.OnManageLeagueAndSeason();
                }
            };

            return view;
        }

        private LeagueBaseTabView SelectedTabView
        {
            get => Get<LeagueBaseTabView>(null);
            set => Set(value);
        }

        private XView CreateTabbedPages()
        {
            var pager = new XTabbedPageView(XDirection4Way.Down);

            // The order in which pages are added fixes their indexes (Summary 0, Standings 1,
            // Games 2), and these are the values bound to SubPage below.
            pager.AddPage("Summary", new LeagueSummaryTabView(_leaguePageModel));

            pager.AddPage("Standings", new LeagueStandingsTabView(_leaguePageModel));

            pager.AddPage("Games", new LeagueGamesTabView(_leaguePageModel));

            // The first tab is selected before the binding below runs, so its initial callback
            // sees the Summary view.
            pager.SelectedTabIndex = 0;

            // Runs now, so the first tab becomes SelectedTabView and gets OnAppearing during
            // construction. The "as" cast yields null for any non-LeagueBaseTabView content, and
            // OnTabPageChanged rejects that null.
            BindAndRunNow(pager, nameof(pager.SelectedTabContentView),
                () => OnTabPageChanged(pager.SelectedTabContentView as LeagueBaseTabView));

            pager.Bind(nameof(pager.SelectedTabIndex), _leaguePageModel, nameof(_leaguePageModel.SubPage));

            return pager;
        }

        private void OnTabPageChanged(LeagueBaseTabView selectedPageView)
        {
            if (!XLog.AssertArgumentNotNull(selectedPageView, nameof(selectedPageView), nameof(OnTabPageChanged))) return;

            try
            {
                // The tab is stored before OnAppearing, so the page's OnAppearing can forward to
                // it later.
                SelectedTabView = selectedPageView;
                selectedPageView.OnAppearing();
                UpdateButtonBar();
            }
            catch (Exception ex)
            {
                // An exception from a tab's OnAppearing is logged and not rethrown out of the
                // binding callback.
                XLog.Error(ex);
            }
        }

        protected override void InitButtonBarButtons()
        {

            ButtonBar.AddEmptySpace();
            // The reference is kept so UpdateButtonBar can toggle the button.
            _btnAddGame = ButtonBar.AddCreateItemButton("Add\nGame", OnAddGameClicked);


            ButtonBar.AddEmptyNarrowSpace();

            ButtonBar.AddImageButton("Season\nStats", "ic_trending_up_black_36dp.png", () => {
                    ControlsViewModel.NavigateTo(XPageViewType.SeasonStats);
                });

            // The Publish button exists only when the publish feature is enabled.
            if (AppConfig.EnablePublishFeature)
            {
                ButtonBar.AddEmptyNarrowSpace();

                ButtonBar.AddImageButton("Publish", "document_arrow_right_outline_64.png",() => {
                    ControlsViewModel.NavigateTo(XPageViewType.PublishLeague);
                }).ImagePadding = new XThickness(0,6,3,6);
            }
        }

        void UpdateButtonBar()
        {
            UpdateButtonBar(true);
        }
        void UpdateButtonBar(bool addGameAllowed)
        {
            // Returns without change if the button bar has not been built yet.
            if (!XLog.AssertNotNull(_btnAddGame, nameof(_btnAddGame), nameof(UpdateButtonBar))) return;

            ButtonBar.SuspendLayout();

            _btnAddGame.Enabled = addGameAllowed;

            ButtonBar.ResumeLayout();
        }

        private async void OnAddGameClicked()
        {
            // Disabling the button first stops a second add from starting while the awaits below
            // are pending; the finally block re-enables it on every exit path.
            UpdateButtonBar(false);
            try
            {

                // The league manager must finish initialising before CheckCanAddGame is asked.
                await _leaguePageModel.LeagueManager.WaitForInitialiseToFinishAsync();

                if (!await _leaguePageModel.LeagueManager.CheckCanAddGame()) return;

                
                var dlg = new AddGameResultsDialog(ControlsViewModel, ControlsViewModel.LeagueManager.CurrentSeason);
                // A cancelled dialog returns here, and the finally block still re-enables the
                // button.
                if (!await dlg.ShowDialog()) return;

                // A blank game takes priority over any selected game data; if neither is set,
                // nothing is added.
                if (dlg.AddBlankGame)
                {
                    await _leaguePageModel.OnAddBlankGameAsync();
                }
                else
                if (dlg.SelectedGameData != null)
                {
                    await _leaguePageModel.OnAddGameAsync(dlg.SelectedGameData);
                }

                dlg.Clear();
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                // Errors are both logged and shown to the user, and then the finally block runs.
                await XMessageBox.ShowErrorMessageAsync(ex);
            }
            finally
            {
                UpdateButtonBar(true);
            }
        }
    }
}
