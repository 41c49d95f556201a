namespace XPokerRef.Models;

/// <summary>
/// The categories of the poker dictionary. All shows the entries of every enabled category.
/// </summary>
public enum DictionaryCategory
{
    All,
    Definition,
    Abbreviation,
    Nicknames,
    PokerHands,
    Quotes,

    /// <summary>
    /// The whole glossary: the same as All.
    /// </summary>
    Glossary = All,
}
