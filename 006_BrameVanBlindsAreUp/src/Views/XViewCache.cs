/*
 * Keeps a registry that maps each page type to its page class and to size weights for portrait and
 * landscape layouts, and creates each page instance only when it is first asked for. The
 * constructor refreshes the Portrait and Landscape presets for the current UI idiom, then
 * registers every page through AddViewInfo; some pages are registered only when an AppConfig flag
 * is on. GetView looks up the entry and returns its stored Instance, or builds one on the UI
 * thread through CreateView and stores it back in the entry. The weight getters read the stored
 * integers and return 50 for unregistered types.
 */
using BrameVan.BlindsAreUp.Views.Pages;
using BrameVan.BlindsAreUp.Views.Pages.PlayerTracking;
using BrameVan.BlindsAreUp.Views.Pages.RunTourney;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages;
using BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;
using BrameVan.BlindsAreUp.Views.Pages.Tools;
using BrameVan.BlindsAreUp.Views.Pages.League;
using BrameVan.BlindsAreUp.Views.Pages.Players;
using BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy;
using BrameVan.BlindsAreUp.ViewModels;

using XLib;
using XLib.Views;


using System;
using System.Collections.Generic;

namespace BrameVan.BlindsAreUp.Views
{
    /// <summary>
    /// Each page object is built at most once per successful creation and then reused from its
    /// ViewInfo, so page state survives between visits for as long as this cache lives.
    /// </summary>
    public class XViewCache
    {
        /// <summary>
        /// Passed unchanged as the second constructor argument to every page that CreateView
        /// builds, so all pages share one view model.
        /// </summary>
        private XPagesViewModel _controlsViewModel;
        /// <summary>
        /// Holds one entry per page type; AddViewInfo assigns by indexer, so registering the same
        /// type twice keeps only the later entry and discards its size weights and any instance.
        /// </summary>
        private Dictionary<XPageViewType, ViewInfo> _views = new Dictionary<XPageViewType, ViewInfo>();
        public XViewCache(XPagesViewModel cvm)
        {
            _controlsViewModel = cvm;

            // The static constructors already ran Init once, but these calls re-read
            // XPlatform.UserInterfaceIdiom so the presets match the current idiom; Init returns
            // early when the idiom is unchanged, so repeated construction costs nothing.
            Portrait.Init();
            Landscape.Init();

            // These locals copy the preset structs after Init, so every registration below uses
            // values for the current idiom; for example, pMediumView is Portrait.Large, which is
            // 50 on a tablet and 66 otherwise.
            var pMaxView = Portrait.Full;
            var lMinView = Landscape.Half;
            var pMediumView = Portrait.Large;
            var pSmallView = Portrait.Small;
            var lMediumView = Landscape.Large;
            var lMaxView = Landscape.Full;

            // The run page alone uses Portrait.Wrap, stored as -1, a value outside the 0 to 100
            // range of the other presets; how -1 is laid out is up to the callers of
            // GetPortaitWeight.
            AddViewInfo(XPageViewType.RunTourney, typeof(RunTourneyPage), Portrait.Wrap, lMinView);

            AddViewInfo(XPageViewType.TourneyStatusNumbersPage, typeof(TourneyStatusNumbersPage), pMediumView, lMinView);
            AddViewInfo(XPageViewType.TourneyPlayersPage, typeof(TourneyPlayersPage), pMediumView, lMediumView);
            AddViewInfo(XPageViewType.TourneyStatusPage, typeof(TourneyStatusPage), pMediumView, lMinView);

            AddViewInfo(XPageViewType.SetUpTourney, typeof(SetUpTourneyPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.EditTourneyInfo, typeof(EditTourneyInfoPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ChipStacks, typeof(ChipStacksPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ChipSetEditor, typeof(ChipSetEditorPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ChipColours, typeof(ChipColoursPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.BlindsSchedule, typeof(BlindsSchedulePage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.TimerOptions, typeof(TimerOptionsPage), pMediumView, lMediumView);
            AddViewInfo(XPageViewType.ScheduleGenerator, typeof(ScheduleGeneratorPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.MoneyAndPrizes, typeof(MoneyAndPrizesPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.SaveTourney, typeof(SaveTourneyPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.LoadTourney, typeof(LoadTourneyPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ConfigSeating, typeof(ConfigSeatingPage), pMediumView, lMediumView);
            AddViewInfo(XPageViewType.RunSeating, typeof(RunSeatingPage), pMediumView, lMediumView);

            AddViewInfo(XPageViewType.DisplaySettings, typeof(DisplaySettingsPage), pMediumView, lMinView);
            AddViewInfo(XPageViewType.BlindsDisplayColours, typeof(BlindsDisplayColoursPage), pMediumView, lMediumView);
            AddViewInfo(XPageViewType.BackgroundImage, typeof(BackgroundImagePage), pMediumView, lMinView);
            AddViewInfo(XPageViewType.EditSidebarComponent, typeof(SidebarComponentPage), pMediumView, lMinView);
            AddViewInfo(XPageViewType.AlarmSettings, typeof(AlarmsPage), pSmallView, lMediumView);

            // players
            AddViewInfo(XPageViewType.PlayerDatabase, typeof(PlayerDatabasePage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.PlayerDatabaseSettings, typeof(PlayerDatabaseSettingsPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ImportPlayerDatabase, typeof(ImportPlayerDatabasePage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ExportPlayerDatabase, typeof(ExportPlayerDatabasePage), pSmallView, lMediumView);

            // misc tools
            AddViewInfo(XPageViewType.DealCalculator, typeof(DealCalculatorPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.SidePotCalculator, typeof(SidePotCalculatorPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.GameHistory, typeof(GameHistoryPage), pMaxView, lMediumView);
            AddViewInfo(XPageViewType.RandomSelector, typeof(RandomSelectorPage), pMaxView, lMediumView);
            AddViewInfo(XPageViewType.PokerDictionary, typeof(PokerDictionaryPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.PokerQuotes, typeof(PokerQuotesPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.PokerTdaRules, typeof(PokerTdaRulesPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.CastBlindsDisplay, typeof(CastBlindsDisplayPage), pMaxView, lMediumView);
            AddViewInfo(XPageViewType.KeyboardShortcuts, typeof(KeyboardShortcutsPage), pMaxView, lMediumView);
            AddViewInfo(XPageViewType.BlindsDisplayLanguage, typeof(BlindsDisplayLanguagePage), pMaxView, lMediumView);
            AddViewInfo(XPageViewType.TroubleShooting, typeof(TroubleShootingPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.ImportSettings, typeof(ImportSettingsPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ExportSettings, typeof(ExportSettingsPage), pSmallView, lMediumView);

            // poker league
            AddViewInfo(XPageViewType.PokerLeague, typeof(PokerLeaguePage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.EditGameResults, typeof(EditGameResultsPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.ManageLeague, typeof(ManageLeaguePage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.SeasonSettings, typeof(SeasonSettingsPage), pSmallView, lMediumView);
            AddViewInfo(XPageViewType.SeasonStats, typeof(SeasonStatsPage), pSmallView, lMaxView);
            AddViewInfo(XPageViewType.StatsReport, typeof(StatsReportPage), pSmallView, lMaxView);
            // Pages behind a disabled flag are never put in the dictionary, so GetView logs an
            // internal error and returns null for them, even though CreateView still has cases for
            // them.
            if (AppConfig.EnablePublishFeature)
            {
                AddViewInfo(XPageViewType.PublishLeague, typeof(PublishLeaguePage), pSmallView, lMaxView);
                AddViewInfo(XPageViewType.PublishDetails, typeof(PublishDetailsPage), pSmallView, lMaxView);
                AddViewInfo(XPageViewType.PublishPreview, typeof(PublishPreviewPage), pSmallView, lMaxView);
            }

            AddViewInfo(XPageViewType.Tools, typeof(ToolsPage), pMaxView, lMediumView);

            if (AppConfig.EnableWebServerFeature)
            {
                AddViewInfo(XPageViewType.TourneyServer, typeof(TourneyServerPage), pSmallView, lMediumView);
                AddViewInfo(XPageViewType.RemoteControl, typeof(RemoteControlPage), pSmallView, lMediumView);
                AddViewInfo(XPageViewType.RemoteDisplay, typeof(RemoteDisplayPage), pSmallView, lMediumView);
            }

            if (AppConfig.EnablePokerStrategyTools)
            {
                AddViewInfo(XPageViewType.StartingHandsHeatmap, typeof(StartingHandsHeatmapPage), pSmallView, lMaxView);
            }

            AddViewInfo(XPageViewType.Upgrades, typeof(UpgradesPage), pSmallView, lMediumView);
        }
        /// <summary>
        /// Construction goes through the explicit switch, not ConstructType, which is only checked
        /// for null; adding a page therefore needs both an AddViewInfo call and a matching case
        /// here, and the two must name the same class.
        /// </summary>
        private XView CreateView(XPageViewType viewType)
        {
            var viewInfo = GetViewInfo(viewType);
            // GetViewInfo has already logged when the key is missing, so this branch adds a second
            // log line naming the method that failed.
            if (viewInfo is null || viewInfo.ConstructType is null)
            {
                XLog.InternalError($"XViewCache.CreateView unsupported view info type: {viewType}");
                return null;
            }

            // Any exception thrown by a page constructor is caught below and logged, and the
            // method returns null instead of letting the exception reach GetView and its UI-thread
            // call.
            try
            {
                switch (viewType)
                {
                    // Each case passes viewType back into the page, so a page knows which registry
                    // key it was created for.
                    case XPageViewType.RunTourney: return new RunTourneyPage(viewType, _controlsViewModel);

                    case XPageViewType.TourneyPlayersPage: return new TourneyPlayersPage(viewType, _controlsViewModel);
                    case XPageViewType.TourneyStatusPage: return new TourneyStatusPage(viewType, _controlsViewModel);
                    case XPageViewType.TourneyStatusNumbersPage: return new TourneyStatusNumbersPage(viewType, _controlsViewModel);

                    case XPageViewType.SetUpTourney: return new SetUpTourneyPage(viewType, _controlsViewModel);
                    case XPageViewType.EditTourneyInfo: return new EditTourneyInfoPage(viewType, _controlsViewModel);
                    case XPageViewType.ChipStacks: return new ChipStacksPage(viewType, _controlsViewModel);
                    case XPageViewType.ChipSetEditor: return new ChipSetEditorPage(viewType, _controlsViewModel);
                    case XPageViewType.ChipColours: return new ChipColoursPage(viewType, _controlsViewModel);
                    case XPageViewType.BlindsSchedule: return new BlindsSchedulePage(viewType, _controlsViewModel);
                    case XPageViewType.TimerOptions: return new TimerOptionsPage(viewType, _controlsViewModel);
                    case XPageViewType.ScheduleGenerator: return new ScheduleGeneratorPage(viewType, _controlsViewModel);
                    case XPageViewType.MoneyAndPrizes: return new MoneyAndPrizesPage(viewType, _controlsViewModel);
                    case XPageViewType.SaveTourney: return new SaveTourneyPage(viewType, _controlsViewModel);
                    case XPageViewType.LoadTourney: return new LoadTourneyPage(viewType, _controlsViewModel);
                    case XPageViewType.ConfigSeating: return new ConfigSeatingPage(viewType, _controlsViewModel);
                    case XPageViewType.RunSeating: return new RunSeatingPage(viewType, _controlsViewModel);

                    case XPageViewType.DisplaySettings: return new DisplaySettingsPage(viewType, _controlsViewModel);
                    case XPageViewType.BlindsDisplayColours: return new BlindsDisplayColoursPage(viewType, _controlsViewModel);
                    case XPageViewType.BackgroundImage: return new BackgroundImagePage(viewType, _controlsViewModel);
                    case XPageViewType.EditSidebarComponent: return new SidebarComponentPage(viewType, _controlsViewModel);
                    case XPageViewType.AlarmSettings: return new AlarmsPage(viewType, _controlsViewModel);

                    case XPageViewType.PlayerDatabase: return new PlayerDatabasePage(viewType, _controlsViewModel);
                    case XPageViewType.PlayerDatabaseSettings: return new PlayerDatabaseSettingsPage(viewType, _controlsViewModel);
                    case XPageViewType.ImportPlayerDatabase: return new ImportPlayerDatabasePage(viewType, _controlsViewModel);
                    case XPageViewType.ExportPlayerDatabase: return new ExportPlayerDatabasePage(viewType, _controlsViewModel);

                    case XPageViewType.PokerLeague: return new PokerLeaguePage(viewType, _controlsViewModel);
                    case XPageViewType.EditGameResults: return new EditGameResultsPage(viewType, _controlsViewModel);
                    case XPageViewType.ManageLeague: return new ManageLeaguePage(viewType, _controlsViewModel);
                    case XPageViewType.SeasonSettings: return new SeasonSettingsPage(viewType, _controlsViewModel);
                    case XPageViewType.SeasonStats: return new SeasonStatsPage(viewType, _controlsViewModel);
                    case XPageViewType.StatsReport: return new StatsReportPage(viewType, _controlsViewModel);
                    case XPageViewType.PublishLeague: return new PublishLeaguePage(viewType, _controlsViewModel);
                    case XPageViewType.PublishDetails: return new PublishDetailsPage(viewType, _controlsViewModel);
                    case XPageViewType.PublishPreview: return new PublishPreviewPage(viewType, _controlsViewModel);

                    case XPageViewType.Tools: return new ToolsPage(viewType, _controlsViewModel);
                    case XPageViewType.TroubleShooting: return new TroubleShootingPage(viewType, _controlsViewModel);

                    case XPageViewType.DealCalculator: return new DealCalculatorPage(viewType, _controlsViewModel);
                    case XPageViewType.SidePotCalculator: return new SidePotCalculatorPage(viewType, _controlsViewModel);
                    case XPageViewType.GameHistory: return new GameHistoryPage(viewType, _controlsViewModel);
                    case XPageViewType.RandomSelector: return new RandomSelectorPage(viewType, _controlsViewModel);
                    case XPageViewType.PokerDictionary: return new PokerDictionaryPage(viewType, _controlsViewModel);
                    case XPageViewType.PokerQuotes: return new PokerQuotesPage(viewType, _controlsViewModel);
                    case XPageViewType.PokerTdaRules: return new PokerTdaRulesPage(viewType, _controlsViewModel);
                    case XPageViewType.CastBlindsDisplay: return new CastBlindsDisplayPage(viewType, _controlsViewModel);
                    case XPageViewType.KeyboardShortcuts: return new KeyboardShortcutsPage(viewType, _controlsViewModel);
                    case XPageViewType.BlindsDisplayLanguage: return new BlindsDisplayLanguagePage(viewType, _controlsViewModel);
                    case XPageViewType.ImportSettings: return new ImportSettingsPage(viewType, _controlsViewModel);
                    case XPageViewType.ExportSettings: return new ExportSettingsPage(viewType, _controlsViewModel);

                    case XPageViewType.TourneyServer: return new TourneyServerPage(viewType, _controlsViewModel);
                    case XPageViewType.RemoteControl: return new RemoteControlPage(viewType, _controlsViewModel);
                    case XPageViewType.RemoteDisplay: return new RemoteDisplayPage(viewType, _controlsViewModel);

                    case XPageViewType.StartingHandsHeatmap: return new StartingHandsHeatmapPage(viewType, _controlsViewModel);

                    case XPageViewType.Upgrades: return new UpgradesPage(viewType, _controlsViewModel);
                }
                // Reached only when a type is registered but has no case in the switch, for
                // example a new AddViewInfo line without a matching constructor case.
                XLog.InternalError($"XViewCache.CreateView: Construction not supported for: {viewType}");
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            // Null is returned on both failure paths; GetView stores it as the Instance, and
            // because its cache check skips only non-null instances, the next request tries to
            // build the page again.
            return null;
        }
        /// <summary>
        /// Only the integer Value of each preset is stored, so a later Init that changes the preset
        /// structs does not alter entries that are already registered.
        /// </summary>
        private void AddViewInfo(XPageViewType viewType, Type constructType, Portrait portaitWeight, Landscape landscapeWeight)
        {
            var viewInfo = new ViewInfo(viewType, constructType, portaitWeight.Value, landscapeWeight.Value);
            _views[viewType] = viewInfo;
        }
        /// <summary>
        /// Returns null after logging when the type is not registered; callers must handle that
        /// null themselves.
        /// </summary>
        private ViewInfo GetViewInfo(XPageViewType viewType)
        {
            if (!_views.TryGetValue(viewType, out var info))
            {
                XLog.InternalError($"XViewCache.GetViewInfo: '{viewType}'");
            }
            return info;
        }

        /// <summary>
        /// Returns the shared page for a type, building it on first use; returns null when the type
        /// is not registered or creation failed.
        /// </summary>
        public XView GetView(XPageViewType viewType)
        {
            if (!_views.TryGetValue(viewType, out var viewInfo))
            {
                XLog.InternalError($"XViewCache.GetView: '{viewType}'");
                return null;
            }

            // A cached instance is returned directly on the calling thread, without a switch to
            // the UI thread.
            if (viewInfo.Instance is not null) return viewInfo.Instance;

            // The lambda writes viewInfo.Instance and the next line reads it, so this relies on
            // the call waiting for the lambda to finish; building on the UI thread also keeps page
            // construction off background threads.
            XObject.RunOnUIThreadAndWait(() => 
            { viewInfo.Instance = CreateView(viewType); });

            return viewInfo.Instance;
        }

        /// <summary>
        /// An unregistered type gives 50 here with no log entry, unlike GetView, so a missing
        /// registration shows up as a default size rather than an error.
        /// </summary>
        public int GetPortaitWeight(XPageViewType viewType)
        {
            if (!_views.TryGetValue(viewType, out var info))
            {
                return 50;
            }
            return info.PortraitWeight;
        }

        /// <summary>
        /// Same lookup and fallback as the portrait getter, reading LandscapeWeight instead.
        /// </summary>
        public int GetLandscapeWeight(XPageViewType viewType)
        {
            if (!_views.TryGetValue(viewType, out var info))
            {
                return 50;
            }
            return info.LandscapeWeight;
        }

        /// <summary>
        /// Wraps a portrait size weight as an int; the static fields are shared presets that Init
        /// rewrites when the UI idiom changes.
        /// </summary>
        public struct Portrait
        {
            public readonly int Value;
            /// <summary>
            /// Remembers the idiom the presets were last computed for, so Init can skip the work
            /// when nothing has changed.
            /// </summary>
            private static XUserInterfaceIdiom _uiIdiom;
            public static Portrait Small;
            public static Portrait Half;
            public static Portrait Large;
            public static Portrait Full;
            public static Portrait Wrap;
            public Portrait(int value)
            {
                Value = value;
            }
            /// <summary>
            /// Runs Init before the first use of any static member, so the presets are filled even
            /// if the cache constructor's own Init call has not run yet.
            /// </summary>
            static Portrait()
            {
                Init();
            }
            /// <summary>
            /// Compares the cached idiom with the platform's current one and rebuilds all five
            /// presets only when they differ.
            /// </summary>
            public static void Init()
            {
                if (_uiIdiom == XPlatform.UserInterfaceIdiom)
                {
                    // Mode already set
                    return;
                }

                _uiIdiom = XPlatform.UserInterfaceIdiom;
                // Only Tablet is tested; every other idiom takes the else branch. On a tablet
                // Small, Half and Large all become 50, while other idioms spread them as 40, 50
                // and 66; Full is 100 and Wrap is -1 on both.
                if (_uiIdiom == XUserInterfaceIdiom.Tablet)
                {
                    Small = new Portrait(50);
                    Half = new Portrait(50);
                    Large = new Portrait(50);
                    Full = new Portrait(100);
                    // Wrap keeps -1 on every idiom, so it stays distinct from every percentage
                    // preset.
                    Wrap = new Portrait(-1);
                }
                else
                {
                    Small = new Portrait(40);
                    Half = new Portrait(50);
                    Large = new Portrait(66);
                    Full = new Portrait(100);
                    Wrap = new Portrait(-1);
                }
            }
        }
        /// <summary>
        /// Landscape counterpart of Portrait, with only the Half, Large and Full presets and no
        /// Small or Wrap.
        /// </summary>
        public struct Landscape
        {
            public readonly int Value;
            private static XUserInterfaceIdiom _uiIdiom;
            public static Landscape Half;
            public static Landscape Large;
            public static Landscape Full;
            public Landscape(int value)
            {
                Value = value;
            }
            static Landscape()
            {
                Init();
            }
            /// <summary>
            /// Follows the same skip-if-unchanged rule as Portrait.Init, keeping its own cached
            /// idiom, so the two structs refresh independently.
            /// </summary>
            public static void Init()
            {
                if (_uiIdiom == XPlatform.UserInterfaceIdiom)
                {
                    // Mode already set
                    return;
                }

                _uiIdiom = XPlatform.UserInterfaceIdiom;
                // A tablet narrows Large to 50 so it matches Half; other idioms use 66. Half stays
                // 50 and Full stays 100 on both.
                if (_uiIdiom == XUserInterfaceIdiom.Tablet)
                {
                    Half = new Landscape(50);
                    Large = new Landscape(50);
                    Full = new Landscape(100);
                }
                else
                {
                    Half = new Landscape(50);
                    Large = new Landscape(66);
                    Full = new Landscape(100);
                }
            }
        }
        /// <summary>
        /// Mutable record per page type; all fields are public, and GetView writes Instance after
        /// the entry has been created.
        /// </summary>
        public class ViewInfo
        {
            /// <summary>
            /// Set from the registry key in the constructor, so it always equals the key the entry
            /// is stored under.
            /// </summary>
            public XPageViewType PageType;
            public int PortraitWeight;
            public int LandscapeWeight;

            /// <summary>
            /// Checked by CreateView only to reject entries that lack a class; the switch decides
            /// which type is actually constructed.
            /// </summary>
            public Type ConstructType;
            /// <summary>
            /// Starts as null and is set by GetView from CreateView's result, which may be null
            /// again after a failed creation.
            /// </summary>
            public XView Instance;

            /// <summary>
            /// The parameter names describe the weights as percentages; the values are stored
            /// unchecked, including the -1 that Portrait.Wrap supplies.
            /// </summary>
            public ViewInfo(XPageViewType pageType, Type constructType, int portraitSizeInPercent, int landscapeSizeInPercent)
            {
                PageType = pageType;
                PortraitWeight = portraitSizeInPercent;
                LandscapeWeight = landscapeSizeInPercent;

                ConstructType = constructType;
                Instance = null;
            }
        }
    }
}
