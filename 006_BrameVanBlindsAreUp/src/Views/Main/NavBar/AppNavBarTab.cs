namespace BrameVan.BlindsAreUp.Views.Main.NavBar;

/// <summary>
/// Represents all the possible tabs of the app.
/// </summary>
public enum AppNavBarTab
{
    None,
    Home,
    SetUpTourney,
    Alarms,
    Display,
    Players,
    League,
    Tools,
    About,
    Tools2,
}
