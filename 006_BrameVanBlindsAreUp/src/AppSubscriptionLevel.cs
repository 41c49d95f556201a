/*
 * Lists the app subscription tiers: None, NoAds, and three Pro levels.
 */
namespace BrameVan.BlindsAreUp;

public enum AppSubscriptionLevel
{
    None,
    NoAds,
    Pro1,
    Pro2,
    Pro3,
}
