/*
 * Log entry categories: None as the zero default, then Timer and Level.
 */
namespace BrameVan.BlindsAreUp.Models.Log;

public enum LogEntryCategory
{
    None,

    Timer,
    Level,
}
