namespace XPokerRef.Models;

/// <summary>
/// One dictionary entry: a term (for a quote, who said it) and its text, in one category.
/// </summary>
public class XPokerTerm(DictionaryCategory category, string term, string text)
{
    public DictionaryCategory Category { get; } = category;
    public string Term { get; } = term;
    public string Text { get; } = text;

    /// <summary>
    /// Index letter of the entry: the term's first letter or digit, upper case.
    /// </summary>
    public string IndexLetter
    {
        get
        {
            foreach (var c in Term)
                if (char.IsLetterOrDigit(c))
                    return char.ToUpperInvariant(c).ToString();
            return "#";
        }
    }
}
