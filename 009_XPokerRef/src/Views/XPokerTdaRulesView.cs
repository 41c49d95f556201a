using System.Text;

using XLib;
using XLib.Views;

namespace XPokerRef.Views;

/// <summary>
/// Display Poker TDA Rules
/// </summary>
public class XPokerTdaRulesView : XTableLayoutView
{
    public XPokerTdaRulesView()
    {
        _webView = new XWebView("WebView");
        // We must raise scroll event in this view object or we lose our scroll location.
        _webView.RaiseNonUserScrollEvents = true;
        _webView.HtmlEvent += _webView_HtmlEvent;

        // Each keystroke restarts this task, so DoSearch runs only after a 250 ms pause in typing.
        _delayedDoSearch = new XDelayedTask(
            async () => { await DoSearch(); },
            250, true, true);

        SetCellView(0, 0, CreateSearchBar());
        SetCellView(1, 0, _webView);
        SetRowHeights([-1, -2]);

        // BeginLoad is async void and returns at its first await, so the constructor finishes
        // while the rules are still loading.
        BeginLoad();
    }

    /// <summary>
    /// The last scroll position of our WebView, so we can go back to that position later.
    /// </summary>
    public int ScrollY
    {
        get { return GetInt(0, "ScrollY"); }
        private set { Set(value, "ScrollY"); }
    }

    /// <summary>
    /// Scroll our WebView to the begnning.
    /// </summary>
    public void ScrollToTop()
    {
        _webView.ScrollToY(0);
    }

    /// <summary>
    /// Creates the search bar area at the top of this view.
    /// </summary>
    XView CreateSearchBar()
    {
        _searchBar = new SearchBar();
        _searchBar.SearchTextChanged += () =>
        {
            ShowSearchResults(_searchBar.Text);
        };
        return _searchBar;
    }

    /// <summary>
    /// Called when our WebView reports an HTML event.
    /// LinkClick may carry the URI scheme 'def:' for a TDA rule reference found elsewhere in the HTML document.
    /// </summary>
    void _webView_HtmlEvent(object sender, XWebView.HtmlEventArgs e)
    {
        if (e.EventType == XWebView.HtmlEventType.LinkClick)
        {
            e.Handled = true;
            var linkClicked = e.ElementHRef;
            // Strips the 'def:' scheme and a leading '#', leaving either an element id to scroll
            // to or a website URL.
            if (linkClicked.StartsWith("def:"))
                linkClicked = linkClicked.Substring(4);
            if (linkClicked.StartsWith('#'))
                linkClicked = linkClicked.TrimStart('#');
            if (linkClicked.StartsWith("http")) // if a website URL to open
            {
                XPlatform.TryOpenWithDefaultApp(linkClicked);
                return;
            }
            // The id must match an anchor built by HRefIdFromText, such as the span ids written
            // for chapters.
            _webView.ScrollToElement(linkClicked);
        }
        // We save scroll position in order to restore when we come back to this view.
        else if (e.EventType is XWebView.HtmlEventType.Scroll)
        {
            // Every reported scroll is saved; with RaiseNonUserScrollEvents a programmatic scroll
            // also updates ScrollY.
            ScrollY = e.ScrollY;
        }
    }

    /// <summary>
    /// Asynchronously load and display all Poker TDA rules.
    /// </summary>
    async void BeginLoad()
    {
        _webView.Text = "Loading...";
        try
        {
            // Parsing runs off the UI thread. ShowAllRules then runs after the await, back on the
            // calling context.
            await Task.Run(LoadRules);
            ShowAllRules();
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
            _webView.Text = ex.Message;
        }
    }

    /// <summary>
    /// Load all Poker TDA rule information from our embedded text, and create all HTML for these rules.
    /// </summary>
    void LoadRules()
    {
        var textAllRules = XResourceUtils.GetEmbeddedResourceString(typeof(XPokerTdaRulesView).Assembly, "PokerTdaRules.html");
        var sbHtml = new StringBuilder();

        // Chapters keys are chapter texts with the h1 tags removed. A duplicate chapter text makes
        // Add throw, and BeginLoad then shows the exception message.
        Chapters = [];

        // Dictionary of <Rule, RuleHeading[]>, dictionary of <Chapter, Rule[]>
        Dictionary<string, List<string>>? currentRuleHeadings = null;
        List<string>? currentRuleHeadingDescriptions = null;
        int lineCount = 1;
        // Read text line by line.
        foreach (string t in textAllRules.Split(['\r', '\n']))
        {
            var lineHtml = t;
            // Is a line empty?
            if (!string.IsNullOrEmpty(t))
            {
                // Is a line a chapter?
                if (t.StartsWith("<h1>"))
                {
                    // Starts a new chapter. The next body line with no h2 before it is filed under
                    // an empty heading.
                    currentRuleHeadings = [];
                    currentRuleHeadingDescriptions = null;
                    var entryText = t.Replace("<h1>", "").Replace("</h1>", "");
                    var chapterAnchor = HRefIdFromText(entryText);
                    Chapters.Add(entryText, currentRuleHeadings);
                    lineHtml = $"<h1><span id=\"{chapterAnchor}\">{entryText}</span></h1>";
                }
                // Is a line a rule heading (subsection)?
                else if (t.StartsWith("<h2>"))
                {
                    // Add this heading to the current chapter's rule headings.
                    currentRuleHeadingDescriptions = [];
                    // An h2 line before any h1 line trips this assert and the heading is not
                    // stored. A repeated heading text within one chapter makes Add throw.
                    if (XLog.AssertNotNull(currentRuleHeadings, nameof(currentRuleHeadings), nameof(LoadRules)))
                        currentRuleHeadings.Add(t, currentRuleHeadingDescriptions);
                }
                // Is a line not under a Rule heading (at end of section)?
                else if (currentRuleHeadingDescriptions == null)
                {
                    // This branch files the line itself under the empty heading. Later lines then
                    // go into that same list.
                    currentRuleHeadingDescriptions = [];
                    // The empty key can be added only once per chapter, since
                    // currentRuleHeadingDescriptions stays non-null until the next h1.
                    if (XLog.AssertNotNull(currentRuleHeadings, nameof(currentRuleHeadings), nameof(LoadRules)))
                        currentRuleHeadings.Add("", currentRuleHeadingDescriptions);
                    currentRuleHeadingDescriptions.Add(t);
                }
                // Line is a rule subsection body line.
                else
                {
                    currentRuleHeadingDescriptions.Add(t);
                }
                lineCount++;
                sbHtml.AppendLine(lineHtml);
            }
        }
        _htmlAllRules = sbHtml.ToString();
    }

    /// <summary>
    /// TDA logo as Base64 encoded string suitable for <img src="data:image/jpg;base64,  XXX here />
    /// </summary>
    static string? PokerTDALogoBase64
    {
        get
        {
            try
            {
                return Convert.ToBase64String(
                    XResourceUtils.GetEmbeddedResourceBytes(typeof(XPokerTdaRulesView).Assembly, "PokerTDA2.jpg"));
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                // An empty string leaves the img data URI empty, so the page still renders without
                // the logo.
                return "";
            }
        }
    }

    /// <summary>
    /// Lazily-created Table of Contents in HTML, including chapters but not individual rules.
    /// </summary>
    string? HtmlTableOfContents
    {
        get
        {
            // Built once and cached. It is never rebuilt even if the rules are reloaded.
            if (_tableOfContentsHtml == null && Chapters != null)
            {
                var sb = new StringBuilder();
                sb.AppendLine("<ol class=\"toc-list\" role=\"list\">");
                foreach (var chapter in Chapters.Keys)
                {
                    var entryText = chapter.Replace("<h1>", "").Replace("</h1>", "");
                    var chapterAnchor = HRefIdFromText(entryText);
                    sb.AppendLine($"<li><a href=\"{XWebView.HRefSchemePrefix}#{chapterAnchor}\">{entryText}</a></li>");
                }
                sb.AppendLine("</ol>");
                _tableOfContentsHtml = sb.ToString();
            }
            return _tableOfContentsHtml;
        }
    }

    /// <summary>
    /// String to use in HTML reference, given plain rule text as displayed.
    /// </summary>
    string HRefIdFromText(string t)
    {
        // Must produce the same id for the anchor and the link. For example, "Players, Seating:
        // Misc" becomes "players_seating_misc".
        return t
            .Replace("/", "")
            .Replace(",", "")
            .Replace(":", "")
            .Replace("  ", " ")
            .Replace(' ', '_')
            .ToLower();
    }

    /// <summary>
    /// Display all Poker TDA Rules and table of contents.
    /// </summary>
    void ShowAllRules()
    {
        var sb = new StringBuilder();
        if (XPlatform.IsAndroid)
            sb.AppendLine("<!doctype html>\r\n");
        sb.AppendLine(HtmlStart);
        sb.AppendLine(HtmlIntroduction);
        // If Chapters is still null, HtmlTableOfContents returns null and AppendLine writes only a
        // line break.
        sb.AppendLine(HtmlTableOfContents);
        sb.AppendLine(HtmlPokerTDACopyright);
        sb.AppendLine(_htmlAllRules);
        sb.AppendLine("</body>\r\n</html>\r\n");
        _webView.Text = sb.ToString();
    }

    /// <summary>
    /// Store lastest search text and kick off a task to search.
    /// </summary>
    void ShowSearchResults(string? searchText)
    {
        // May be called for every keystroke. Only the latest text is kept and the delay restarts.
        lock (_lock)
        {
            _searchText = searchText;
            _delayedDoSearch.Start();
        }
    }

    /// <summary>
    /// Display latest search results.
    /// </summary>
    async Task DoSearch()
    {
        string? searchTextLower;
        // Ensure only one search task is running simultaneously.
        lock (_lock)
        {
            // If a search is already running, the delayed task is restarted so the newest text is
            // searched once the current search ends.
            if (_isSearching)
            {
                _delayedDoSearch.Start();
                return;
            }
            searchTextLower = _searchText?.Trim()?.ToLowerInvariant();
            _isSearching = true;
        }
        try
        {
            // Is there no search text?
            if (string.IsNullOrEmpty(searchTextLower))
            {
                // Only do something if we were showing search results before.
                if (_isShowingSearchResults)
                {
                    ShowAllRules();
                    _isShowingSearchResults = false;
                }
                return;
            }
            // Searches of one or two characters are not run.
            if (searchTextLower.Length < 3)
            {
                _webView.Text = "Type at least three characters to search.";
                _isShowingSearchResults = true;
                return;
            }
            _webView.Text = "Searching...";
            // Wait a second so that previous search task can complete.
            await Task.Delay(1000);
            _webView.Text = GetSearchResultsHtml(searchTextLower);
            _isShowingSearchResults = true;
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
            _webView.Text = "(error while searching)";
        }
        finally
        {
            // This runs on every path, including the early returns, so searching can never stay
            // locked.
            _isSearching = false;
        }
    }

    /// <summary>
    /// Search all rules, return HTML showing matching rules as well as their chapter for context.
    /// </summary>
    string GetSearchResultsHtml(string searchTextLower)
    {
        var sb = new StringBuilder();
        // Iterate chapters and rules checking for matching text.
        foreach (var chapter in Chapters.Keys)
        {
            var rules = Chapters[chapter];
            foreach (var rule in rules.Keys)
            {
                var isFound = false;
                // The heading line is matched with its HTML tags included, so a search for "h2"
                // matches every heading.
                if (rule.ToLowerInvariant().Contains(searchTextLower))
                {
                    isFound = true;
                }
                else
                {
                    foreach (var line in rules[rule])
                    {
                        if (line.ToLowerInvariant().Contains(searchTextLower))
                        {
                            isFound = true;
                            break;
                        }
                    }
                }
                if (isFound)
                {
                    sb.AppendLine(HtmlHighlight(rule, searchTextLower));
                    foreach (var line in rules[rule])
                    {
                        sb.AppendLine(HtmlHighlight(line, searchTextLower));
                    }
                }
            }
        }

        // With no match, a bare message is returned without the html/body wrapper.
        if (sb.Length == 0)
        {
            sb.AppendLine("Not found.");
        }
        else
        {
            sb.Insert(0, HtmlStart);
            sb.Append("</body>\r\n</html>\r\n");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Show found text highlighted in HTML for a line of text.
    /// </summary>
    string HtmlHighlight(string text, string lowerCaseSearchText)
    {
        var indexOf = text.IndexOf(lowerCaseSearchText, StringComparison.OrdinalIgnoreCase);
        if (indexOf == -1)
            return text;
        // Only the casing of the first match is wrapped. Replace is case-sensitive, so later
        // matches with a different casing are not highlighted. The match can also fall inside an
        // HTML tag.
        var caseSpecificText = text.Substring(indexOf, lowerCaseSearchText.Length);
        var caseSpecicEmphasized = "<span class=\"found\">" + caseSpecificText + "</span>";
        return text.Replace(caseSpecificText, caseSpecicEmphasized);
    }

    static readonly string HtmlStart =
        "<html>\r\n" +
        "<head>\r\n" +
        "<meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=yes'>\r\n" +
        "<style>\r\n" +
        "body { background-color: white; }\r\n" +
        "body { font-family: sans-serif; }\r\n" +
        "body { color: #333333; }\r\n" +
        "h1 { font-size: 1.5em; text-align: center; margin-top: 2em; }\r\n" +
        "h2 { font-size: 1.2em; margin-bottom: 0.3em; }\r\n" +
        "p { margin-top: 0.3em; }\r\n" +
        "a { color: black; }\r\n" +
        ".banner { }\r\n" +
        ".banner img { width: 45%; height: auto; float: left; }\r\n" +
        ".intro { clear: left; }\r\n" +
        ".toc-list { list-style-type: none; }\r\n" +
        ".toc-list { padding: 0; margin-bottom: 2em; margin-left: 3ch; }\r\n" +
        ".toc-list li { margin-bottom: 0.5em; }\r\n" +
        ".copyright { font-size: 90%; margin-bottom: 2em; }\r\n" +
        ".center { text-align: center; }\r\n" +
        ".found { background-color: yellow; }\r\n" +
        (XPlatform.IsWindows ? "body { font-size: 80%; }" : "") + "\r\n" +
        "</style>\r\n" +
        "</head>\r\n<body>\r\n";
    
        /// <summary>
        /// PokerTDALogoBase64 is evaluated once, when the static fields are initialized, so the
        /// image is read only once.
        /// </summary>
        static readonly string HtmlIntroduction =
        "<div class=\"banner\"><img src=\"data:image/jpg;base64," + PokerTDALogoBase64 + "\" />\r\n" +
        "<p class=\"center\"><b>POKER TOURNAMENT DIRECTORS ASSOCIATION</br>\r\n" +
        "2024 Rules Version 1.0</br>Oct 2024</b></p></div>\r\n\r\n" +
        "<div class=\"intro\"><p></br>The Poker TDA is a voluntary poker industry association founded in 2001.\r\n" +
        "The TDA mission is to increase global uniformity of poker tournament rules.\r\n" +
        "TDA Rules supplement the conventional rules of this house.\r\n" +
        "In case of conflict with a gaming agency, the agency rules apply.</p></div>\r\n";

        static readonly string HtmlPokerTDACopyright = 
            $"<p class=\"copyright\"><i>TDA rules used by permission of the Poker TDA, Copyright 2024, <a href=\"{XWebView.HRefSchemePrefix}#https://www.pokertda.com\">https://www.pokertda.com</a>. All rights reserved.</i></p>";

    #region Private Data

    SearchBar? _searchBar;

    /// <summary>
    /// View to show Poker TDA Rules (HTML)
    /// </summary>
    readonly XWebView _webView;

    /// <summary>
    /// Task that delays before showing new search results (to allow user to keep typing).
    /// </summary>
    readonly XDelayedTask _delayedDoSearch;

    /// <summary>
    /// HTML for all rules.
    /// </summary>
    string? _htmlAllRules;

    /// <summary>
    /// Lock guarding the search state.
    /// </summary>
    object _lock = new();

    /// <summary>
    /// Key = chapter entry, Value = rule headings with their description lines.
    /// </summary>
    Dictionary<string, Dictionary<string, List<string>>>? Chapters;

    string? _tableOfContentsHtml;

    /// <summary>
    /// The lastest text entered as a search (threadsafe).
    /// </summary>
    string? _searchText;

    /// <summary>
    /// We're currently searching for rules (threadsafe).
    /// </summary>
    volatile bool _isSearching;

    /// <summary>
    /// Lets clearing the search box restore the full page only when results were shown, avoiding a
    /// needless reload.
    /// </summary>
    bool _isShowingSearchResults;

    #endregion
}
