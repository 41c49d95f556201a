/*
 * Central navigation state for the app's pages: it holds the selected nav bar tab, the current
 * page and its parameters, and the page models, some created in the constructor and the rest on
 * first read. NavigateTo calls resolve a page's tab, record the page as that tab's current page,
 * note where Back should return, and then post the tab, parameters and page to the UI thread
 * together. When the tab changes from elsewhere, such as a nav bar click, OnSelectedTabChanged
 * reopens that tab's last recorded page or its root page. GetNavigateBackPage reads the recorded
 * return points and falls back on the configured parent page. Dialogs are also built on first use
 * and kept for reuse.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.Tools.DealCalc.Models;
using BrameVan.BlindsAreUp.ViewModels.BlindsDisplay;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using BrameVan.BlindsAreUp.ViewModels.Pages.PlayerTracking;
using BrameVan.BlindsAreUp.Views;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay;
using BrameVan.BlindsAreUp.Views.Main.NavBar;
using BrameVan.BlindsAreUp.Views.Pages.Tools.Casting;
using XLib;
using XLib.Views;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Dialogs;
using BrameVan.BlindsAreUp.Commands;
using BrameVan.BlindsAreUp.Views.Help;
using BrameVan.BlindsAreUp.Features.QuickSetup.Views;
using BrameVan.BlindsAreUp.Tools.DealCalc.ViewModels;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public partial class XPagesViewModel : XObject
    {
        public XChip EditChip;
        public XChip EditChipOriginalColors;

        public readonly XBlindsModel BlindsModel;
        public readonly XBlindsDisplayViewModel BlindsDisplayViewModel;
        public readonly RunTourneyPageModel RunTourneyPageModel;
        public readonly DisplaySettingsPageModel DisplaySettingsPageModel;
        /// <summary>
        /// These page and tool models stay null until their property is first read, and the same
        /// instance is then kept.
        /// </summary>
        TourneyPlayersPageModel _tourneyPlayersPageModel;
        LeaguePageModel _leaguePageModel;
        PublishLeaguePageModel _publishLeaguePageModel;
        EditGameResultsPageModel _editGameResultsPageModel;
        ManageLeaguePageModel _manageLeaguePageModel;
        SeasonSettingsPageModel _seasonSettingsPageModel;
        BlindsDisplayLanguagePageModel _blindsDisplayLanguagePageModel;
        SeatingPageModel _seatingPageModel;
        DealCalcModel _dealCalcModel;
        DealCalcViewModel _dealCalcViewModel;
        public readonly CastScreenPageModel CastScreenPageModel;
        public readonly CastBlindsDisplay CastBlindsDisplay;
        public readonly AppCommands AppCommands;

        /// <summary>
        /// When transitioning to a new page, this is used to hold additional parameters, like a ITourneyPlayer instance.
        /// </summary>
        public IDictionary<string, object> PageParams;

        /// <summary>
        /// True only while ShowPage assigns the tab and page, so OnSelectedTabChanged ignores tab
        /// changes made by navigation and reacts only to other tab changes.
        /// </summary>
        bool _inShowPage;
        PlayerTrackingModeDialog _playerTrackingModeDialog;
        SetNumberOfEntriesDialog _setNumberOfEntriesDialog;
        MainHelpDialog _mainHelpDialog;
        QuickSetupDialog _quickSetupDialog;

        /// <summary>
        /// Maps a page to the tab and page it was opened from, which is its Back target; a null
        /// entry means Back uses the configured parent page instead.
        /// </summary>
        private readonly Dictionary<XPageViewType, TabAndPageTypes> _overrideNavigateBackTo = new();
        /// <summary>
        /// Last page shown on each tab, so selecting the tab again returns there; a tab without an
        /// entry opens its root page.
        /// </summary>
        readonly Dictionary<AppNavBarTab, XPageViewType> _currentTabPages = new();

        public XPagesViewModel(XBlindsModel blindsModel)
        {
            this.BlindsModel = blindsModel;

            BlindsDisplayViewModel = new XBlindsDisplayViewModel(blindsModel);
            RunTourneyPageModel = new RunTourneyPageModel(blindsModel);
            DisplaySettingsPageModel = new DisplaySettingsPageModel();

            CastScreenPageModel = new CastScreenPageModel();
            CastBlindsDisplay = new CastBlindsDisplay(this, "CastOptions.");

            AppCommands = new AppCommands(this);

            // Both sources feed the same handler, and the direct call applies the current state at
            // once rather than waiting for the first change event.
            AppConfig.SubscriptionLevel.Changed += OnSubscriptionLevelChanged;
            XAdsConsent.CanRemoveAds.Changed += OnSubscriptionLevelChanged;
            OnSubscriptionLevelChanged();

            SelectedTab = AppNavBarTab.Home;
            PageParams = null;
            CurrentPage = XPageViewType.RunTourney;

            // Bound only after the initial tab and page are assigned; if the handler runs at once,
            // the empty tab history makes it choose the Home tab's root page.
            this.BindAndRunNow(nameof(SelectedTab), OnSelectedTabChanged);
        }

        public LeagueManager LeagueManager => BlindsModel.LeagueManager;

        /// <summary>
        /// The league home page.
        /// </summary>
        public LeaguePageModel LeaguePageModel => _leaguePageModel ??= new LeaguePageModel(this);

        /// <summary>
        /// The publish league page.
        /// </summary>
        public PublishLeaguePageModel PublishLeaguePageModel => _publishLeaguePageModel ??= new PublishLeaguePageModel(this);

        /// <summary>
        /// The edit game results page.
        /// </summary>
        public EditGameResultsPageModel EditGameResultsPageModel => _editGameResultsPageModel ??= new EditGameResultsPageModel(this);

        /// <summary>
        /// The manage league page.
        /// </summary>
        public ManageLeaguePageModel ManageLeaguePageModel => _manageLeaguePageModel ??= new ManageLeaguePageModel(this);

        /// <summary>
        /// The season settings page.
        /// </summary>
        public SeasonSettingsPageModel SeasonSettingsPageModel => _seasonSettingsPageModel ??= new SeasonSettingsPageModel(this);

        public BlindsDisplayLanguagePageModel BlindsDisplayLanguagePageModel => _blindsDisplayLanguagePageModel ??= new BlindsDisplayLanguagePageModel();

        public SeatingPageModel SeatingPageModel => _seatingPageModel ??= new SeatingPageModel(this);

        public DealCalcModel DealCalcModel => _dealCalcModel ??= new DealCalcModel();

        /// <summary>
        /// Reading this also creates DealCalcModel if needed, so both share one model instance.
        /// </summary>
        public DealCalcViewModel DealCalcViewModel => _dealCalcViewModel ??= new DealCalcViewModel(DealCalcModel);

        /// <summary>
        /// The currently selected tab.
        /// </summary>
        public AppNavBarTab SelectedTab
        {
            get => Get(AppNavBarTab.None);
            set => Set(value);
        }

        /// <summary>
        /// The current view.
        /// </summary>
        public XPageViewType CurrentPage
        {
            get => Get(XPageViewType.RunTourney);
            set => Set(value);
        }

        /// <summary>
        /// True if the user has a license or subscription that allows the use of the early warning alarm.
        /// </summary>
        public bool UserHasFeatureEarlyWarningAlarm
        {
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        /// True if the user has a license or subscription that allows the use of the automatic prize calculation.
        /// </summary>
        public bool UserHasFeatureAutoPrizeCalc
        {
            get => Get(false);
            set => Set(value);
        }

        /// <summary>
        /// True if the user has a license or subscription that allows the use of notifications.
        /// </summary>
        public bool UserHasFeatureNotifications
        {
            get => Get(false);
            set => Set(value);
        }

        public XView CurrentView { get; set; }

        public bool ShowUpgradeButton
        {
            get => Get(false);
            set => Set(value);
        }

        public void NavigateHome()
        {
            BlindsModel.FullScreen = true;
        }

        public void NavigateTo(XPageViewType page)
        {
            NavigateToInternal(page, true, null);
        }

        /// <summary>
        /// Stores a null Back target for the page, so Back from it goes to its configured parent
        /// rather than to the page it came from.
        /// </summary>
        public void NavigateToWithNoReturn(XPageViewType page)
        {
            NavigateToInternal(page, false, null);
        }

        public void NavigateTo(XPageViewType page, IDictionary<string, object> pageParams)
        {
            NavigateToInternal(page, true, pageParams);
        }

        void NavigateToInternal(XPageViewType page, bool allowNavigateBackTo, IDictionary<string, object> pageParams)
        {
            // Asking for the page already shown does nothing, leaving params, tab history and Back
            // targets untouched.
            if (page == CurrentPage)
                return;

            var tab = AppNavConfig.GetTabFromPageType(page);
            if (tab == AppNavBarTab.None) // Use current tab if this is a secondary page
                tab = SelectedTab;

            // Track each tab's current page.
            if (tab == SelectedTab)
                _currentTabPages[tab] = page;

            // Keep track of the previous tab and page so we can override Navigate Back to it.
            if (allowNavigateBackTo)
                _overrideNavigateBackTo[page] = new(SelectedTab, CurrentPage);
            else
                _overrideNavigateBackTo[page] = null;

            // A page that belongs to a tab other than the selected one is not stored as that tab's
            // current page, so later selecting that tab by hand still opens its earlier page or
            // its root.
            ShowPage(tab, page, pageParams);
        }

        /// <summary>
        /// Returns only a page, or None at RunTourney or on error. Example: on Home at page A,
        /// NavigateTo(B) with B mapped to no tab stores (Home, A) for B, so this returns A while B
        /// is shown; after ClearNavigationForPage(B) it returns B's configured parent instead.
        /// </summary>
        public XPageViewType GetNavigateBackPage()
        {
            try
            {
                if (CurrentPage == XPageViewType.RunTourney)
                    return XPageViewType.None;

                var currentPage = CurrentPage;

                // Get the override page after Navigate Back.
                if (!_overrideNavigateBackTo.TryGetValue(currentPage, out var priorPage) || priorPage is null)
                {
                    // The tab chosen here matters only if the page turns out to be the zero value
                    // checked below.
                    var pageType = AppNavConfig.GetParentPage(currentPage, XPageViewType.RunTourney);
                    var tab = AppNavConfig.GetDefaultTabForPage(pageType);
                    if (tab == AppNavBarTab.None) // Use current tab if this is a secondary page
                        tab = SelectedTab;
                    priorPage = new(tab, pageType);
                }

                // Fall back on a root page if we don't have a page.
                var page = priorPage.Page;
                // A Page equal to the enum's zero value is replaced by the root page of the
                // recorded tab.
                if (page == 0)
                    page = AppNavConfig.GetRootPageTypeForTab(priorPage.Tab);

                return page;
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                // Errors are logged and reported as None, the same value used when there is
                // nowhere to go back to.
                return XPageViewType.None;
            }
        }

        public void ClearNavigationForTab(AppNavBarTab tab)
        {
            _currentTabPages.Remove(tab);
        }

        public void ClearNavigationForPage(XPageViewType page)
        {
            // Keeps the key but with a null target, which GetNavigateBackPage treats the same as a
            // missing entry.
            _overrideNavigateBackTo[page] = null;
        }

        private void ShowPage(AppNavBarTab tab, XPageViewType page, IDictionary<string, object> pageParams = null)
        {
            // Tab, params and page are set in one posted action; the tab goes first and the page
            // last, so PageParams is in place when CurrentPage changes.
            PostToUIThread(() =>
            {
                // Stops OnSelectedTabChanged, if the tab assignment raises it, from replacing the
                // requested page with the tab's remembered one.
                _inShowPage = true;
                SelectedTab = tab;
                PageParams = pageParams;
                CurrentPage = page;
                _inShowPage = false;
            });
        }

        void OnSelectedTabChanged()
        {
            if (_inShowPage)
                return;

            // User clicked on tab.
            // Go to the tab's current page.
            if (!_currentTabPages.TryGetValue(SelectedTab, out var page))
                page = AppNavConfig.GetRootPageTypeForTab(SelectedTab);

            PageParams = null;
            // Assigned directly rather than through NavigateToInternal, so a tab switch records no
            // Back target and no tab history.
            CurrentPage = page;
        }

        public void NavigateToPlayerTrackingPage(IDictionary<string, object> pageParams = null)
        {
            if (BlindsModel.PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase)
            {
                // Only the player database mode uses TourneyPlayersPage, and its model is asked to
                // configure itself first; every other mode opens the numbers page.
                TourneyPlayersPageModel.RequestConfigureForAnyAction();
                NavigateTo(XPageViewType.TourneyPlayersPage, pageParams);
            }
            else
            {
                NavigateTo(XPageViewType.TourneyStatusNumbersPage, pageParams);
            }
        }

        public async Task ShowPlayerTrackingModeDialogAsync()
        {
            await GetPlayerTrackingModeDialog().ShowAsync();
        }

        public PlayerTrackingModeDialog GetPlayerTrackingModeDialog()
        {
            if (_playerTrackingModeDialog is null)
            {
                _playerTrackingModeDialog = new PlayerTrackingModeDialog(BlindsModel);
                // Attached once, when the dialog is first built; a mode change forgets the Home
                // tab's remembered page, so the next Home selection opens its root page.
                _playerTrackingModeDialog.ModeSelectionChanged += () => { ClearNavigationForTab(AppNavBarTab.Home); };
            }

            return _playerTrackingModeDialog;
        }

        public async Task ShowSetNumberOfEntriesDialog()
        {
            // Built on the first call and reused afterward, bound to the same payout calculator
            // model.
            _setNumberOfEntriesDialog ??= new SetNumberOfEntriesDialog(BlindsModel.PayoutCalculatorModel);
            await _setNumberOfEntriesDialog.ShowAsync();
        }

        public MainHelpDialog ShowMainHelpDialog()
        {
            _mainHelpDialog ??= new MainHelpDialog();

            // A second call while the dialog is open does not show it again; the same instance is
            // returned either way.
            if (!_mainHelpDialog.IsShowing)
                _mainHelpDialog.Show();

            return _mainHelpDialog;
        }
    }
}
