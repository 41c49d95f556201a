namespace BrameVan.BlindsAreUp.ViewModels;

/// <summary>
/// Represents all the possible page views in the application.
/// The numbers below are arbitrary and are meaningless (in terms of order, for example).
/// </summary>
public enum XPageViewType
{
    /// <summary>
    /// None means no page is chosen.
    /// </summary>
    None,

    RunTourney,
    TourneyStatusNumbersPage,
    TourneyPlayersPage,
    TourneyStatusPage,
    SetUpTourney,
    EditTourneyInfo,
    ChipStacks,
    ChipSetEditor,
    ChipColours,
    BlindsSchedule,
    TimerOptions,
    ScheduleGenerator,
    MoneyAndPrizes,
    SaveTourney,
    LoadTourney,
    ConfigSeating,
    RunSeating,
    DisplaySettings,
    BlindsDisplayColours,
    BackgroundImage,
    EditSidebarComponent,
    AlarmSettings,
    PlayerDatabase,
    PlayerDatabaseSettings,
    ImportPlayerDatabase,
    ExportPlayerDatabase,
    PokerLeague,
    EditGameResults,
    ManageLeague,
    SeasonSettings,
    SeasonStats,
    StatsReport,
    PublishLeague,
    PublishDetails,
    PublishPreview,
    Tools,
    TroubleShooting,
    DealCalculator,
    SidePotCalculator,
    GameHistory,
    RandomSelector,
    PokerDictionary,
    PokerQuotes,
    PokerTdaRules,
    CastBlindsDisplay,
    KeyboardShortcuts,
    BlindsDisplayLanguage,
    ImportSettings,
    ExportSettings,
    TourneyServer,
    RemoteControl,
    RemoteDisplay,
    StartingHandsHeatmap,
    Upgrades,
}
