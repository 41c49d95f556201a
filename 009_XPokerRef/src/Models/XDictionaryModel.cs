using XLib;

namespace XPokerRef.Models;

/// <summary>
/// The poker dictionary: its entries (read once from the embedded PokerDictionary.txt), the
/// categories shown, the selected category, the search text and the navigation history.
/// </summary>
public class XDictionaryModel : XObject
{
    /// <summary>
    /// Every entry of the embedded dictionary, loaded on first use.
    /// </summary>
    static List<XPokerTerm>? _allTerms;

    readonly List<XNavEntry> _navHistory = [];

    /// <summary>
    /// Raised when the user navigates to a category and anchor, or back to an earlier one.
    /// </summary>
    public event EventHandler<XNavEntryEventArgs>? NavigateTo;

    public XDictionaryModel()
    {
        // The history and the search bar's text are not saved, so neither comes back without them.
        DontSaveProperty(nameof(CanNavigateBack));
        DontSaveProperty(nameof(SearchText));
    }

    public bool EnableDefinitionsCategory { get; set; } = true;
    public bool EnableQuotesCategory { get; set; } = true;

    public bool ShowIndexSidebar { get => Get(true); set => Set(value); }
    public DictionaryCategory SelectedCategory { get => Get(DictionaryCategory.All); set => Set(value); }
    public bool CanNavigateBack { get => Get(false); set => Set(value); }

    /// <summary>
    /// The search bar's text; entries are those of the selected category that hold it.
    /// </summary>
    public string SearchText { get => GetString(""); set => Set(value); }

    /// <summary>
    /// Anchor (index letter) shown in the selected category, or null for its top.
    /// </summary>
    public string? Anchor { get; private set; }

    /// <summary>
    /// The categories the user can choose: All, then each enabled category.
    /// </summary>
    public List<DictionaryCategory> Categories
    {
        get
        {
            List<DictionaryCategory> categories = [DictionaryCategory.All, DictionaryCategory.Definition, DictionaryCategory.Abbreviation,
                DictionaryCategory.Nicknames, DictionaryCategory.PokerHands, DictionaryCategory.Quotes];
            if (!EnableDefinitionsCategory)
                categories.Remove(DictionaryCategory.Definition);
            if (!EnableQuotesCategory)
                categories.Remove(DictionaryCategory.Quotes);
            return categories;
        }
    }

    /// <summary>
    /// Entries of the selected category (All: of every enabled category) that hold the search text,
    /// sorted by term.
    /// </summary>
    public List<XPokerTerm> Entries
    {
        get
        {
            var categories = Categories;
            var selected = SelectedCategory;
            var searchText = SearchText.Trim();
            return AllTerms
                .Where(t => categories.Contains(t.Category) && (selected == DictionaryCategory.All || t.Category == selected))
                .Where(t => searchText.Length == 0
                    || t.Term.Contains(searchText, StringComparison.OrdinalIgnoreCase)
                    || t.Text.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.Term, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }

    /// <summary>
    /// The index letters of the entries shown, in order.
    /// </summary>
    public List<string> IndexLetters => Entries.Select(t => t.IndexLetter).Distinct().ToList();

    /// <summary>
    /// Shows the category at the anchor, keeping the current place to go back to.
    /// </summary>
    public void UserRequestsNavigateTo(DictionaryCategory category, string? anchor = null)
    {
        _navHistory.Add(new XNavEntry(SelectedCategory, Anchor));
        CanNavigateBack = true;
        ShowNavEntry(new XNavEntry(category, anchor));
    }

    /// <summary>
    /// Goes back to the place shown before the last navigation.
    /// </summary>
    public void UserNavigatesBack()
    {
        if (_navHistory.Count == 0)
            return;
        var navEntry = _navHistory[^1];
        _navHistory.RemoveAt(_navHistory.Count - 1);
        CanNavigateBack = _navHistory.Count > 0;
        ShowNavEntry(navEntry);
    }

    /// <summary>
    /// Forgets the places to go back to.
    /// </summary>
    public void ResetNavHistory()
    {
        _navHistory.Clear();
        CanNavigateBack = false;
    }

    void ShowNavEntry(XNavEntry navEntry)
    {
        Anchor = navEntry.Anchor;
        SelectedCategory = navEntry.Category;
        NavigateTo?.Invoke(this, new XNavEntryEventArgs(navEntry));
    }

    static List<XPokerTerm> AllTerms => _allTerms ??= LoadTerms();

    /// <summary>
    /// Reads PokerDictionary.txt: a "[Category]" line starts a category, each following
    /// "Term | Text" line is an entry; empty lines and lines starting with '#' are skipped.
    /// </summary>
    static List<XPokerTerm> LoadTerms()
    {
        var terms = new List<XPokerTerm>();
        var text = XResourceUtils.GetEmbeddedResourceString(typeof(XDictionaryModel).Assembly, "PokerDictionary.txt");
        if (text == null)
            return terms;

        var category = DictionaryCategory.Definition;
        foreach (var rawLine in text.Split('\n'))
        {
            var line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                category = Enum.Parse<DictionaryCategory>(line[1..^1]);
                continue;
            }
            var bar = line.IndexOf('|');
            if (bar > 0)
                terms.Add(new XPokerTerm(category, line[..bar].Trim(), line[(bar + 1)..].Trim()));
        }
        return terms;
    }
}
