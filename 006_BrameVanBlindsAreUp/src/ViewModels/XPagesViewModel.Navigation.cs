/*
 * Manages tab-and-page navigation and two shared dialogs. NavigateTo and NavigateBack both end in
 * ShowPage, which sets the selected tab and current page together. They share _currentTabPages,
 * the last page shown per tab, and _overrideNavigateBackTo, a one-shot back target per page. Going
 * back prefers that override and otherwise uses the page's parent from AppNavConfig. The player
 * tracking and quick setup dialogs are created lazily and then reused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Dialogs;
using BrameVan.BlindsAreUp.Features.QuickSetup.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.TourneyServer;
using BrameVan.BlindsAreUp.ViewModels.BlindsDisplay;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.ViewModels.Pages.PlayerTracking;
using BrameVan.BlindsAreUp.Views;
using BrameVan.BlindsAreUp.Views.Help;
using BrameVan.BlindsAreUp.Views.Main.NavBar;
using BrameVan.BlindsAreUp.Views.Pages.Tools.Casting;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.ViewModels {
    public partial class XPagesViewModel: XObject {
        protected override bool NotifyPropertyChangesOnUIThread { get { return true; } }

        public TourneyPlayersPageModel TourneyPlayersPageModel {
            get {
                // Created on first access and cached, so later reads return the same instance.
                if (_tourneyPlayersPageModel == null) {
                    _tourneyPlayersPageModel = new TourneyPlayersPageModel(this);
                }
                return _tourneyPlayersPageModel;
            }
        }

        #region Members
        public TourneyServerModel TourneyServerModel { get { return BlindsModel.TourneyServerModel; } }

#endregion Members
#region Bindings

#endregion Bindings
#region Methods

        private void OnSubscriptionLevelChanged() {
            // The upgrade button shows only when ads can be shown and can be removed; the other
            // flags mirror the current feature set.
            ShowUpgradeButton = XAdsConsent.CanShowAds.Value && XAdsConsent.CanRemoveAds.Value;
            UserHasFeatureEarlyWarningAlarm = AppConfig.UserHasFeatureEarlyWarningAlarm;
            UserHasFeatureAutoPrizeCalc = AppConfig.UserHasFeatureAutoPrizeCount;
            UserHasFeatureNotifications = AppConfig.UserHasFeatureNotifications;
        }

        public void NavigateTo(XPageViewType gotoPage, bool returnToCurrentScreen = true) {
            // Navigating to the page already shown does nothing, and its back target stays as it
            // was.
            if (gotoPage == CurrentPage) return;
            var destinationTab = AppNavConfig.GetTabFromPageType(gotoPage);
            if (destinationTab == AppNavBarTab.None) destinationTab = SelectedTab;
            if (destinationTab == SelectedTab) {
                // Remembers this page as the current tab's page; a page on another tab is not
                // recorded here.
                _currentTabPages[destinationTab] = gotoPage;
            } if (returnToCurrentScreen) {
                // Back from gotoPage will return to the tab and page shown right now. Otherwise
                // the entry is cleared and back uses the parent page.
                _overrideNavigateBackTo[gotoPage] = new TabAndPageTypes(SelectedTab, CurrentPage);
            } else {
                _overrideNavigateBackTo[gotoPage] = null;
            }
            ShowPage(destinationTab, gotoPage);
        }

        public bool NavigateBack() {
            // Close the full-screen display if up
            if (BlindsModel.FullScreen) {
                BlindsModel.FullScreen = false;
                return true;
            }

            // Get going to/returnFrom info
            if (CurrentPage == XPageViewType.RunTourney) return false;
            var gotoPage = CurrentPage;
            // An override is used once: it is cleared here, so a later back from the same page
            // goes to the parent.
            _overrideNavigateBackTo.TryGetValue(gotoPage, out var returnTo);
            if (returnTo != null) {
                _overrideNavigateBackTo[gotoPage] = null;
            } else if (CurrentView != null) {
                var parentPage = AppNavConfig.GetParentPage(gotoPage);
                var parentTab = AppNavConfig.GetDefaultTabForPage(parentPage);
                if (parentTab == AppNavBarTab.None) parentTab = SelectedTab;
                returnTo = new TabAndPageTypes(parentTab, parentPage);
            }
            if (returnTo == null) {
                XLog.InternalError("");
                return false;
            }

            var returnToPage = returnTo.Page;
            // A back target with no page means the root page of its tab.
            if (returnToPage == XPageViewType.None) returnToPage = AppNavConfig.GetRootPageTypeForTab(returnTo.Tab);
            _currentTabPages[returnTo.Tab] = returnToPage;
            ShowPage(returnTo.Tab, returnToPage);
            return true;
        }

        private void ShowPage(AppNavBarTab appNavBarTab, XPageViewType pageType) {
            _inShowPage = true;
            SelectedTab = appNavBarTab;
            CurrentPage = pageType;
            _inShowPage = false;
        }
        private partial class TabAndPageTypes: Tuple<AppNavBarTab, XPageViewType> {
            /// <summary>
            /// The Tuple base gives value equality, and Tab and Page name its two items.
            /// </summary>
            public TabAndPageTypes(AppNavBarTab tab, XPageViewType page): base(tab, page) { }
            public AppNavBarTab Tab { get { return base.Item1; } }
            public XPageViewType Page { get { return base.Item2; } }
        }

        public bool ButtonBarShouldShowOkButton(XView pageView) {
            // If the view has no _viewType of page type, the OK button is shown. Otherwise it is
            // hidden only on the selected tab's nav bar root screen.
            if (!XLog.Assert(pageView.HasProperty("_viewType"))) return true;
            var viewType = pageView.GetProperty("_viewType");
            if (!XLog.Assert(viewType is XPageViewType)) return true;
            return !AppNavConfig.IsNavBarRootScreen(SelectedTab, (XPageViewType) viewType);
        }
        #endregion Methods

        #region Dialogs
        public async void ShowPlayerTrackingModeDialog() {
            // Passes true, so a mode selection navigates to the matching page.
            await ShowPlayerTrackingModeDialogAsync(true);
        }

        /// <summary>
        /// Read by the handler when a selection fires, so each show call decides whether that
        /// selection navigates.
        /// </summary>
        bool _playerTrackingModeDialogNavigateToPage;

        public async Task ShowPlayerTrackingModeDialogAsync(bool navigateToPage) {
            // The dialog and its handler are created once, so repeated shows reuse one dialog and
            // one handler.
            if (_playerTrackingModeDialog == null) {
                _playerTrackingModeDialog = new PlayerTrackingModeDialog(BlindsModel);
                _playerTrackingModeDialog.ModeSelectionChanged += () => {
                    if (!_playerTrackingModeDialogNavigateToPage) return;
                    if (BlindsModel.PlayerTrackingUsesDatabase) {
                        // Passing false clears the back override, so back from the tracking page
                        // goes to its parent.
                        NavigateTo(XPageViewType.TourneyPlayersPage, false);
                    } else {
                        NavigateTo(XPageViewType.TourneyStatusNumbersPage, false);
                    }
                };
            }
            _playerTrackingModeDialogNavigateToPage = navigateToPage;
            await _playerTrackingModeDialog.ShowAsync();
        }

        public QuickSetupDialog ShowQuickSetupDialog() {
            if (_quickSetupDialog == null) {
                _quickSetupDialog = new QuickSetupDialog(this);
            }
            // Only one quick setup dialog exists, and Show is skipped while it is already up.
            if (!_quickSetupDialog.IsShowing) {
                _quickSetupDialog.Show();
            }
            return _quickSetupDialog;
        }
        #endregion Dialogs
    }
}
