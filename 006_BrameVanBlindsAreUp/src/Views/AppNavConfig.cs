using System;
using System.Collections.Generic;
using System.Linq;
using XLib;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Main.NavBar;

namespace BrameVan.BlindsAreUp.Views;

/// <summary>
/// Central configuration for the navigation bar buttons and page hierarchy.
/// This is the single source of truth for navigation structure.
/// </summary>
public static class AppNavConfig
{   // Private members

    // Static constructor to build the navigation configuration
    static AppNavConfig () {
        // Create individual root page configurations
        AppNavBarButtonConfig roRunTourney = new AppNavBarButtonConfig (AppNavBarTab.Home, XPageViewType.RunTourney, "Run\nTourney");
        // Each button pairs a tab with the page shown when that tab is tapped; the string is the
        // button label, where a line break splits it over two lines.
        AppNavBarButtonConfig roSetupTourney = new AppNavBarButtonConfig (AppNavBarTab.SetUpTourney, XPageViewType.SetUpTourney, "Set Up\nTourney");
        AppNavBarButtonConfig roDisplaySettings = new AppNavBarButtonConfig (AppNavBarTab.Display, XPageViewType.DisplaySettings, "Display");
        AppNavBarButtonConfig roAlarmSettings = new AppNavBarButtonConfig (AppNavBarTab.Alarms, XPageViewType.AlarmSettings, "Alarms");
        AppNavBarButtonConfig roPlayerDatabase = new AppNavBarButtonConfig (AppNavBarTab.Players, XPageViewType.PlayerDatabase, "Player\nDatabase");
        AppNavBarButtonConfig roPokerLeague = new AppNavBarButtonConfig (AppNavBarTab.League, XPageViewType.PokerLeague, "Poker\nLeague");
        AppNavBarButtonConfig roTools = new AppNavBarButtonConfig (AppNavBarTab.Tools2, XPageViewType.Tools, "Tools");
        // This entry has no label and lets the None tab resolve to RunTourney. It sits after the
        // real buttons, so lookups by page in order still give Home for RunTourney.
        AppNavBarButtonConfig roNone = new AppNavBarButtonConfig (AppNavBarTab.None, XPageViewType.RunTourney, "");


        // Only the visible tabs. roNone is left out, so checks against this list never treat the
        // None tab as a root.
        AllRootPages = new List<AppNavBarButtonConfig> 
        {   // Always update AppNavigation.OnToolsRootPageMenuClick when adding an item to this list             
            roRunTourney, roSetupTourney, roDisplaySettings, roAlarmSettings, roPlayerDatabase, roPokerLeague, roTools,
        };

        // The buttons handed to the nav bar: all root pages plus roNone at the end.
        ModeTournamentHost = new List<AppNavBarButtonConfig> ();
        ModeTournamentHost.AddRange (AllRootPages);
        ModeTournamentHost.Add (roNone);

        // Convert list to array for NavBar UI business
        CurrentNavBarButtons =  ModeTournamentHost.ToArray ();

        // Build parent child mapping
        ChildParentPages[XPageViewType.None] = XPageViewType.RunTourney;

        // RunTourney children
        ChildParentPages[XPageViewType.RunTourney] = XPageViewType.None;
        // Every chain of parents must end at a page that maps to None. A cycle would make the
        // hierarchy walks below loop forever.
        ChildParentPages[XPageViewType.TourneyStatusNumbersPage] = XPageViewType.RunTourney;
        ChildParentPages[XPageViewType.TourneyPlayersPage] = XPageViewType.RunTourney;
        // Nested child: the breadcrumb for TourneyStatusPage is RunTourney > TourneyPlayersPage >
        // TourneyStatusPage.
        ChildParentPages[XPageViewType.TourneyStatusPage] = XPageViewType.TourneyPlayersPage;

        // SetupTourney children
        ChildParentPages[XPageViewType.SetUpTourney] = XPageViewType.None;
        // The indexer overwrites, so if a page is listed twice the later entry wins without any
        // error.
        ChildParentPages[XPageViewType.EditTourneyInfo] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.ChipStacks] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.ChipSetEditor] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.ChipColours] = XPageViewType.ChipSetEditor;
        ChildParentPages[XPageViewType.BlindsSchedule] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.TimerOptions] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.ScheduleGenerator] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.MoneyAndPrizes] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.SaveTourney] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.LoadTourney] = XPageViewType.SetUpTourney;
        ChildParentPages[XPageViewType.ConfigSeating] = XPageViewType.SetUpTourney;
        // This page is placed under RunTourney even though it is listed with the set up pages, so
        // it highlights the Home tab.
        ChildParentPages[XPageViewType.RunSeating] = XPageViewType.RunTourney;

        // DisplaySettings children
        ChildParentPages[XPageViewType.DisplaySettings] = XPageViewType.None;
        ChildParentPages[XPageViewType.BlindsDisplayColours] = XPageViewType.DisplaySettings;
        ChildParentPages[XPageViewType.BackgroundImage] = XPageViewType.DisplaySettings;
        ChildParentPages[XPageViewType.EditSidebarComponent] = XPageViewType.DisplaySettings;

        // AlarmSettings children
        ChildParentPages[XPageViewType.AlarmSettings] = XPageViewType.None;

        // PlayerDatabase children
        ChildParentPages[XPageViewType.PlayerDatabase] = XPageViewType.None;
        ChildParentPages[XPageViewType.PlayerDatabaseSettings] = XPageViewType.PlayerDatabase;

        ChildParentPages[XPageViewType.PokerLeague] = XPageViewType.None;
        ChildParentPages[XPageViewType.EditGameResults] = XPageViewType.PokerLeague;
        ChildParentPages[XPageViewType.ManageLeague] = XPageViewType.PokerLeague;
        ChildParentPages[XPageViewType.SeasonSettings] = XPageViewType.ManageLeague;
        ChildParentPages[XPageViewType.SeasonStats] = XPageViewType.PokerLeague;
        ChildParentPages[XPageViewType.StatsReport] = XPageViewType.SeasonStats;

        // When this flag is off, the publish pages have no entry. Their parent then falls back to
        // the default, their breadcrumb is just the page itself, and the tab lookup logs a warning
        // and returns None.
        if (AppConfig.EnablePublishFeature) {
            ChildParentPages[XPageViewType.PublishLeague] = XPageViewType.PokerLeague;
            ChildParentPages[XPageViewType.PublishDetails] = XPageViewType.PublishLeague;
            ChildParentPages[XPageViewType.PublishPreview] = XPageViewType.PublishLeague;
        }
        
        // Tools children
        ChildParentPages[XPageViewType.Tools] = XPageViewType.None;
        ChildParentPages[XPageViewType.Upgrades] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.DealCalculator] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.SidePotCalculator] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.GameHistory] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.RandomSelector] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.PokerDictionary] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.PokerQuotes] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.PokerTdaRules] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.CastBlindsDisplay] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.KeyboardShortcuts] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.BlindsDisplayLanguage] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.TroubleShooting] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.ImportSettings] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.ExportSettings] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.ImportPlayerDatabase] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.ExportPlayerDatabase] = XPageViewType.Tools;
        ChildParentPages[XPageViewType.TourneyServer] = XPageViewType.Tools;      
        ChildParentPages[XPageViewType.RemoteControl] = XPageViewType.Tools;       
        ChildParentPages[XPageViewType.RemoteDisplay] = XPageViewType.Tools;       
        ChildParentPages[XPageViewType.StartingHandsHeatmap] = XPageViewType.Tools;       
        
    }

    /// <summary>
    /// Filled in the static constructor. The dictionary below gets its initializer first, so it
    /// already exists when the constructor fills it.
    /// </summary>
    public static AppNavBarButtonConfig[] CurrentNavBarButtons; 

    /// <summary>
    /// List of all root pages (pages that appear in the navigation bar)
    /// Maps AppNavBarTab to their corresponding root XPageViewType
    /// </summary>
    public static List<AppNavBarButtonConfig> AllRootPages;

    static List<AppNavBarButtonConfig> ModeTournamentHost;
    
    /// <summary>
    /// Hierarchy mapping: Child → Parent
    /// Defines all non-root pages and their parent page
    /// </summary>
    static Dictionary<XPageViewType, XPageViewType> ChildParentPages = new Dictionary<XPageViewType, XPageViewType>();

    // Public members


    public static List<XPageViewType> PageTypeBreadcrumbsList(
        XPageViewType pageType) {
        // Returns the path from the root down to the page, for example StatsReport gives
        // PokerLeague, SeasonStats, StatsReport. None gives an empty list.
        List<XPageViewType> xPageViewTypes = new List<XPageViewType>();

        // Root pages map to None, which ends the walk after the root has been added.
        while (pageType != XPageViewType.None) {
            // Add to front of hierarchy list
            xPageViewTypes.Insert(0, pageType);

            // Move to parent page
            if (!ChildParentPages.TryGetValue(pageType, out XPageViewType parentPageType)) {
                // A page with no entry still appears as the only crumb.
                break;
            }

            pageType = parentPageType;
        }
        
        return xPageViewTypes;
    } // PageTypeBreadcrumbsList
    

    /// <summary>
    /// Gets the parent XPageView for any page type.
    /// Checks the hierarchy mapping first, returns default (RunTourney) if not found.
    /// </summary>
    /// <param name="childType">The child page type</param>
    /// <param name="defaultParent">Default parent if not in hierarchy (defaults to RunTourney)</param>
    /// <returns>Parent page type</returns>
    public static XPageViewType GetParentPage(XPageViewType childType,
        XPageViewType defaultParent = XPageViewType.RunTourney) {
        // Root pages return None here, not defaultParent. The default is used only for pages with
        // no entry.
        if (ChildParentPages.TryGetValue(childType, out XPageViewType value)) {
            return value;
        }
        return defaultParent;
    }
    
    /// <summary>
    /// Finds which AppNavBarTab should be highlighted for a given page type.
    /// Traverses up the hierarchy to find the root page, then looks up the corresponding tab.
    /// Returns AppNavBarTab.None if the page type is not in AppNavConfig.
    /// </summary>
    /// <param name="pageType">The XPageViewType to lookup</param>
    /// <returns>The AppNavBarTab that should be highlighted, or None if not in AppNavConfig</returns>
    public static AppNavBarTab GetTabFromPageType(XPageViewType pageType) {
        // Walk up the hierarchy to find the root page
        while (ChildParentPages.TryGetValue(pageType, out XPageViewType parentPage) && 
               parentPage != XPageViewType.None) {
            // The walk stops at the last page before None. For None itself, it first steps to
            // RunTourney.
            pageType = parentPage;
        }
        
        // Look up which tab corresponds to this root page
        foreach (AppNavBarButtonConfig rootPage in CurrentNavBarButtons) {
            // The first match wins, so RunTourney resolves to Home rather than to the None button
            // that appears later in the list.
            if (rootPage.RootPageType == pageType) {
                return rootPage.TabSelection;
            }
        }
        
        // If we get here, the page type is not configured in AppNavConfig
        XLog.Warning ($"Page '{pageType}' is not in AppNavConfig page hierarchy");
        // Reached for pages whose chain ends outside the nav bar roots, such as unmapped pages.
        return AppNavBarTab.None;
    }

    /// <summary>
    /// Gets the root page type for a given tab.
    /// </summary>
    /// <param name="tab">The AppNavBarTab to lookup</param>
    /// <returns>The root XPageViewType for that tab</returns>
    public static XPageViewType GetRootPageTypeForTab (AppNavBarTab tab) {
        // Searches the list that includes roNone, so the None tab returns RunTourney without an
        // error.
        foreach (AppNavBarButtonConfig button in CurrentNavBarButtons) {
            if (button.TabSelection == tab) {
                return button.RootPageType;
            }
        }
        
        // Fallback (shouldn't happen with proper configuration)
        XLog.InternalError ($"Unsupported AppNavBarTab: {tab}");
        // RunTourney is returned as the fallback so that callers always get a page they can
        // navigate to.
        return XPageViewType.RunTourney;
    } // GetRootPageTypeForTab


    /// <summary>
    /// Checks if a given AppNavBarTab and XPageViewType combination represents a navbar root screen.
    /// A navbar root screen is where the currently selected tab matches the navbar button,
    /// and the current page is the root page for that button.
    /// </summary>
    /// <param name="currentTab">The currently selected tab in the navbar</param>
    /// <param name="currentPageType">The current page being displayed</param>
    /// <returns>True if this is a navbar root screen; otherwise false</returns>
    public static bool IsNavBarRootScreen (AppNavBarTab currentTab, XPageViewType currentPageType) {
        foreach (AppNavBarButtonConfig button in CurrentNavBarButtons) {
            // Both values must match the same button. Because of roNone, the pair (None,
            // RunTourney) also counts as a root screen.
            if (currentTab == button.TabSelection && currentPageType == button.RootPageType) {
                return true;
            }
        }
        return false;
    } // IsNavBarRootScreen


    /// <summary>
    /// Checks if a given XPageViewType represents a navbar root screen.
    /// A navbar root screen is a page that matches one of the root pages in the navbar buttons.
    /// </summary>
    /// <param name="pageType">The XPageViewType to check</param>
    /// <returns>True if this is a navbar root screen; otherwise false</returns>
    public static bool IsNavBarRootScreen (XPageViewType pageType) {
        // This checks only the visible tabs. The ! only silences the nullable warning, since the
        // static constructor always sets the list.
        var foundRootPage = AllRootPages!.FirstOrDefault (c => c.RootPageType == pageType);
        return foundRootPage != null;
    } // IsNavBarRootScreen
    

    // Given a page type, what is the default tab for that page?
    public static AppNavBarTab GetDefaultTabForPage (XPageViewType pageType) {
       
        // Walk up the hierarchy to find the root page
        while (ChildParentPages.TryGetValue(pageType, out XPageViewType parentPage) && 
               parentPage != XPageViewType.None) {
            // The same walk as GetTabFromPageType.
            pageType = parentPage;
        }
        
        // Look up which tab corresponds to this root page
        foreach (AppNavBarButtonConfig rootPage in AllRootPages!) {
            if (pageType == rootPage.RootPageType) {
                return rootPage.TabSelection;
            }
        }

        return AppNavBarTab.None;
    } // GetDefaultTabForPage
}
