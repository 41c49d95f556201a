namespace XPokerRef.Models;

/// <summary>
/// One place in the dictionary: a category and the anchor (index letter) shown in it.
/// </summary>
public class XNavEntry(DictionaryCategory category, string? anchor)
{
    public DictionaryCategory Category { get; } = category;
    public string? Anchor { get; } = anchor;
}
