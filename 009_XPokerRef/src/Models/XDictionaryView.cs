/*
 * Shows the dictionary screen: a search bar, a row of category buttons, and below them an index
 * sidebar next to a web view. Input goes into the model, through SearchText and
 * UserRequestsNavigateTo. Bindings on SelectedCategory and SearchText call ShowEntries, which
 * rebuilds the HTML and the sidebar from the model's Entries. The NavigateTo handler scrolls on
 * each navigation, including a jump to an anchor within the same category. The category buttons
 * are created only in the constructor, from the Categories the model gives at that moment.
 */
using System.Net;
using System.Text;

using XLib;
using XLib.Views;
using XPokerRef.Views;

namespace XPokerRef.Models;

/// <summary>
/// Shows an XDictionaryModel: a search bar, a button per category, the index letters at the left
/// (when ShowIndexSidebar) and the entries as HTML.
/// </summary>
public class XDictionaryView : XTableLayoutView
{
    public XDictionaryView(XDictionaryModel dictionaryModel) : base("DictionaryView")
    {
        _model = dictionaryModel;

        _searchBar = new SearchBar();
        _searchBar.EmptyTextMessage = "Search";
        _searchBar.SearchTextChanged += () => _model.SearchText = _searchBar.Text;

        _categoryBar = new XButtonBar();
        _categoryBar.FillParent = false;
        _categoryBar.WidthFillParent = true;
        foreach (var category in _model.Categories)
        {
            // Each button navigates to its own category, since foreach gives the lambda a fresh
            // variable each time round.
            var btn = new XCustomButton(CategoryTitle(category), () => _model.UserRequestsNavigateTo(category));
            _categoryBar.AddButton(btn);
            // Kept so that ShowEntries can mark the selected category's button.
            _categoryButtons[category] = btn;
        }

        _indexSidebar = new XTableLayoutView("IndexSidebar");
        _indexSidebar.HeightFillParent = true;

        _webView = new XWebView("WebView");

        var content = new XTableLayoutView("DictionaryContent");
        content.FillParent = true;
        content.SetCellView(0, 0, _indexSidebar);
        content.SetCellView(0, 1, _webView);
        content.SetColumnWidths(-1, -2);

        SetCellView(0, 0, _searchBar);
        SetCellView(1, 0, _categoryBar);
        SetCellView(2, 0, content);
        SetRowHeights(-1, -1, -2);

        Bind(_model, nameof(XDictionaryModel.SelectedCategory), ShowEntries);
        Bind(_model, nameof(XDictionaryModel.SearchText), ShowEntries);
        Bind(_model, nameof(XDictionaryModel.ShowIndexSidebar), () => _indexSidebar.Visible = _model.ShowIndexSidebar);
        // ShowNavEntry sets Anchor before SelectedCategory, so when the binding runs ShowEntries,
        // the model already holds the new anchor.
        _model.NavigateTo += (s, e) => ScrollToAnchor(e.NavEntry.Anchor);

        // Sets the initial state directly, next to the bindings that handle later changes.
        _indexSidebar.Visible = _model.ShowIndexSidebar;
        ShowEntries();
    }

    /// <summary>
    /// Keyboard input goes to the search bar.
    /// </summary>
    public override void Focus()
    {
        base.Focus();
        // Focus is passed on to the search bar after the base call.
        _searchBar.Focus();
    }

    static string CategoryTitle(DictionaryCategory category) => category switch
    {
        DictionaryCategory.Definition => "Definitions",
        DictionaryCategory.Abbreviation => "Abbrev.",
        DictionaryCategory.PokerHands => "Hands",
        _ => category.ToString(),
    };

    /// <summary>
    /// Shows the entries of the selected category that hold the search text, and their index
    /// letters.
    /// </summary>
    void ShowEntries()
    {
        // Marks only the button of the selected category as selected.
        foreach (var (category, btn) in _categoryButtons)
            btn.Selected = category == _model.SelectedCategory;

        var entries = _model.Entries;
        var sb = new StringBuilder();
        sb.AppendLine("<html>\r\n<head>\r\n<meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=yes'>");
        sb.AppendLine("<style>body { font-family: sans-serif; color: #333333; } .term { font-weight: bold; } .letter { font-size: 1.3em; margin-top: 1em; }</style>");
        sb.AppendLine("</head>\r\n<body>");
        string? letter = null;
        foreach (var entry in entries)
        {
            // Entries come sorted by term, so entries with the same letter mostly sit together. A
            // heading appears wherever the letter changes, and its id is what ScrollToElement
            // finds.
            if (entry.IndexLetter != letter)
            {
                letter = entry.IndexLetter;
                sb.AppendLine($"<div class=\"letter\" id=\"{letter}\">{letter}</div>");
            }
            // For a quote, Term holds the speaker: the text is shown in quotes with the speaker in
            // italics below.
            if (entry.Category == DictionaryCategory.Quotes)
                sb.AppendLine($"<p>\"{WebUtility.HtmlEncode(entry.Text)}\"<br/><i>{WebUtility.HtmlEncode(entry.Term)}</i></p>");
            else
                sb.AppendLine($"<p><span class=\"term\">{WebUtility.HtmlEncode(entry.Term)}</span>: {WebUtility.HtmlEncode(entry.Text)}</p>");
        }
        if (entries.Count == 0)
            sb.AppendLine("<p>Not found.</p>");
        sb.AppendLine("</body>\r\n</html>");
        _webView.Text = sb.ToString();

        // Rebuilt on every update, with one button per index letter; IndexLetters runs the
        // filtered query again.
        _indexSidebar.Clear();
        int row = 0;
        foreach (var indexLetter in _model.IndexLetters)
        {
            // SelectedCategory is read when the button is clicked, and the jump is pushed onto the
            // navigation history.
            var btn = new XCustomButton(indexLetter, () => _model.UserRequestsNavigateTo(_model.SelectedCategory, indexLetter));
            btn.PaddingAll = 2;
            _indexSidebar.SetCellView(row++, 0, btn);
        }

        // After the HTML is replaced, scrolls to the model's anchor, or to the top when there is
        // none.
        ScrollToAnchor(_model.Anchor);
    }

    void ScrollToAnchor(string? anchor)
    {
        if (string.IsNullOrEmpty(anchor))
            _webView.ScrollToY(0);
        else
            _webView.ScrollToElement(anchor);
    }

    readonly XDictionaryModel _model;
    readonly SearchBar _searchBar;
    readonly XButtonBar _categoryBar;
    readonly Dictionary<DictionaryCategory, XCustomButton> _categoryButtons = [];
    readonly XTableLayoutView _indexSidebar;
    readonly XWebView _webView;
}
