/*
 * Event arguments that hand one XNavEntry to an event's handlers.
 */
namespace XPokerRef.Models;

public class XNavEntryEventArgs(XNavEntry navEntry) : EventArgs
{
    /// <summary>
    /// Set from the constructor argument; only this class can replace it.
    /// </summary>
    public XNavEntry NavEntry { get; private set; } = navEntry;
}
