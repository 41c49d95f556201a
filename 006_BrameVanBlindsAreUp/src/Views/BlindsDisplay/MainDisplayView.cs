/*
 * Shows a poker tournament's blinds timer as one column of seven rows: tournament title, level
 * title, timer, message, current blinds, a previous/next blinds panel, and a seating view. The
 * constructor builds the child views, records which row each one sits in, then subscribes to the
 * blinds model, its schedule, the theme, language strings and view-model properties. Every
 * notification ends in a few update methods that rewrite text, styles or row heights. Rows are
 * hidden by setting their height to 0, never by removing views. The seating view model's
 * ShowSeatsFullScreen flag picks between the normal layout and one where seating fills most of the
 * screen and the timer and blinds move into the level-title row.
 */
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.BlindsDisplay;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay;

public class MainDisplayView : XTableLayoutView
{
    public readonly XThickness LeftRightPadding = new XThickness(5, 0);

    private readonly XBlindsDisplayViewModel _blindsDisplayViewModel;
    private readonly SeatingDisplayViewModel _seatingDisplayViewModel;

    private readonly XBlindsModel _blindsModel;

    private XTextView2 _txtTourneyTitle;
    private XTextView2 _txtLevelTitle;
    /// <summary>
    /// The row index fields are assigned by the constructor in display order, main title 0 through
    /// seating 6. The row-height methods address rows only through these fields, so reordering the
    /// SetCellView calls keeps them in step.
    /// </summary>
    private int _rowMainTitle = 0;
    private int _rowLevelTitle = 0;
    private int _rowTimer = 0;
    private int _rowMessage = 0;
    private int _rowMainBlinds = 0;
    private int _rowPrevNextBlinds = 0;
    private int _rowSeating = 0;
    private XTextView2 _txtTimer;
    private XTextView2 _txtMessage;
    private XBlindsView _mainBlindsView;
    private XTableLayoutView _layoutPrevNextBlinds;
    private XTextView2 _txtPrevBlindsLabel;
    private XBlindsView _prevBlindsView;
    private XTextView2 _txtNextBlindsLabel;
    private XBlindsView _nextBlindsView;
    private XView _seatingView;

    /// <summary>
    /// Read by UpdateStyles to choose between a transparent title background with bold secondary
    /// text and the theme's title color with regular text.
    /// </summary>
    private bool _showingBackgroundImage;

    public bool ShowingBackgroundImage
    {
        get => _showingBackgroundImage;
        // The setter reapplies all theme colors and styles even when the value is unchanged, so
        // the title background and bold fonts follow the new value at once.
        set
        {
            _showingBackgroundImage = value;
            OnThemeColorsChanged();
        }
    }

    public MainDisplayView(XPagesViewModel pagesViewModel) : base("#MainDisplayView")
    {
        _blindsDisplayViewModel = pagesViewModel.BlindsDisplayViewModel;
        _seatingDisplayViewModel = pagesViewModel.BlindsDisplayViewModel.SeatingDisplayViewModel;
        _blindsModel = _blindsDisplayViewModel.BlindsModel;

        FillParent = true;
        // Seven rows, one for each SetCellView call below.
        RowCount = 7;
        ColumnCount = 1;
        SetColumnWidth(0, -2);

        // The child views must exist before they are placed in cells and before any handler below
        // runs, because every update method dereferences them.
        CreateViewParts();

        // Each row index is captured just before row++ advances, so the index fields always match
        // the cell that was filled.
        int row = 0;
        _rowMainTitle = row;
        SetCellView(row++, 0, _txtTourneyTitle);
        _rowLevelTitle = row;
        SetCellView(row++, 0, _txtLevelTitle);
        _rowTimer = row;
        SetCellView(row++, 0, _txtTimer);
        _rowMessage = row;
        SetCellView(row++, 0, _txtMessage);
        _rowMainBlinds = row;
        SetCellView(row++, 0, _mainBlindsView);
        _rowPrevNextBlinds = row;
        SetCellView(row++, 0, _layoutPrevNextBlinds);
        _rowSeating = row;
        SetCellView(row++, 0, _seatingView);

        // Sets the heights of all seven rows from the current full-screen seating flag. This also
        // sets the seating view's visibility for the first time.
        UpdateRowHeights();

        _txtLevelTitle.Click += _txtLevelTitle_Click;
        _txtTimer.Click += _txtTimer_Click;
        _txtMessage.Click += _txtMessage_Click;
        // A label and its blinds view share one handler, so tapping either part of the previous or
        // next panel behaves the same.
        _txtPrevBlindsLabel.Click += _prevBlindsView_Click;
        _prevBlindsView.Click += _prevBlindsView_Click;
        _txtNextBlindsLabel.Click += _nextBlindsView_Click;
        _nextBlindsView.Click += _nextBlindsView_Click;

        // The handler is attached first, then OnBlindsModelAllChanged pushes every current model
        // value into the views, because no change event has fired yet.
        _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
        OnBlindsModelAllChanged();
        _blindsModel.BlindSchedule.PropertyChanged += BlindSchedule_PropertyChanged;
        _blindsModel.BlindAddedRemovedEvent += _blindsModel_BlindsChanged;
        _blindsModel.BlindUpdatedEvent += _blindsModel_BlindsChanged;

        // Same pattern for the theme: subscribe, then apply the current colors immediately.
        Theme.ColorsChanged += OnThemeColorsChanged;
        OnThemeColorsChanged();

        // "timer_level" appears only in the message text. The other strings are used by
        // UpdateBlindsViews, so a language change reruns whichever method uses that string.
        Bind(LangStrings.Instance, "timer_level", UpdateMessageText);
        Bind(LangStrings.Instance, "timer_previous", UpdateBlindsViews);
        Bind(LangStrings.Instance, "timer_next", UpdateBlindsViews);
        Bind(LangStrings.Instance, "timer_break", UpdateBlindsViews);
        Bind(LangStrings.Instance, "timer_break_alt", UpdateBlindsViews);
        Bind(LangStrings.Instance, "timer_upcoming_break", UpdateBlindsViews);
        Bind(LangStrings.Instance, "timer_upcoming_break_indefinite", UpdateBlindsViews);
        Bind(LangStrings.Instance, "timer_upcoming_break_minutes", UpdateBlindsViews);

        // The timer text is shown immediately through BindAndRunNow. In full-screen seating mode
        // it also feeds the level-title row.
        BindAndRunNow(_blindsDisplayViewModel, "TimerText", OnTimerTextChanged);
        Bind(_blindsModel.Seating, "SeatDisplayReplacePreviousNextBlinds", OnReplacePreviousNextBlindsChanged);
        Bind(_seatingDisplayViewModel, "IsShowingSeats", OnIsShowingSeatsChanged);
        Bind(_seatingDisplayViewModel, "ShowSeatsFullScreen", OnShowSeatsFullScreenChanged);
    }

    private void CreateViewParts()
    {
        _txtTourneyTitle = NewTourneyTitleTextView();
        _txtLevelTitle = NewLevelTitleTextView();
        _txtTimer = NewTimerTextView();
        _txtMessage = NewMessageTextView();

        // Only the main blinds view is bold from the start. The previous and next views have their
        // bold state set by UpdateStyles.
        _mainBlindsView = new XBlindsView("#_mainBlindsView", false)
        {
            BoldFont = true
        };

        _txtPrevBlindsLabel = NewPrevNextTextView();
        _prevBlindsView = new XBlindsView("#_prevBlindsView", true);
        _txtNextBlindsLabel = NewPrevNextTextView();
        _nextBlindsView = new XBlindsView("#_nextBlindsView", true);

        // A 2x3 sub-table: labels in row 0 and blinds in row 1. Column 0 holds previous, column 2
        // holds next, and middle column 1 stays empty as a gap. The row values are 1 and 3 and the
        // column values 5, 1 and 5.
        _layoutPrevNextBlinds = new XTableLayoutView("#_layoutPrevNextBlinds");
        // The top padding is half the default font size, truncated to an int. For example, a font
        // size of 15 gives 7.
        _layoutPrevNextBlinds.Padding = new XThickness(5, (int)(DefaultFontSize / 2), 5, 0);
        _layoutPrevNextBlinds.RowCount = 2;
        _layoutPrevNextBlinds.ColumnCount = 3;
        _layoutPrevNextBlinds.SetRowHeight(0, 1);
        _layoutPrevNextBlinds.SetRowHeight(1, 3);
        _layoutPrevNextBlinds.SetColumnWidth(0, 5);
        _layoutPrevNextBlinds.SetColumnWidth(1, 1);
        _layoutPrevNextBlinds.SetColumnWidth(2, 5);
        _layoutPrevNextBlinds.SetCellView(0, 0, _txtPrevBlindsLabel);
        _layoutPrevNextBlinds.SetCellView(1, 0, _prevBlindsView);
        _layoutPrevNextBlinds.SetCellView(0, 2, _txtNextBlindsLabel);
        _layoutPrevNextBlinds.SetCellView(1, 2, _nextBlindsView);

        // The seating view gets this view as a parent argument and starts hidden.
        // UpdateRowHeight_PrevNextBlindsAndSeating decides its visibility after that.
        _seatingView = new SeatingDisplayView(_seatingDisplayViewModel, this);
        _seatingView.Visible = false;
    }

    private XTextView2 NewTourneyTitleTextView()
    {
        XTextView2 view = new XTextView2("")
        {
            AutoSize = true,
            PaddingPct = new XThickness(10, 0, 10, 10),
        };
        // Only the tournament title is bound to the view model. The other text views have their
        // Text assigned by the update methods.
        view.BindTextTo(_blindsDisplayViewModel, "TourneyTitleText");
        return view;
    }

    private XTextView2 NewLevelTitleTextView()
    {
        XTextView2 view = new XTextView2("")
        {
            AutoSize = true,
            BoldFont = true,
            PaddingPct = new XThickness(10, 5),
        };
        return view;
    }

    private XTextView2 NewTimerTextView()
    {
        // The timer omits the space above and below its glyphs so the large digits fill their row.
        XTextView2 view = new XTextView2("")
        {
            AutoSize = true,
            BoldFont = true,
            PaddingPct = new XThickness(10, 5),
            OmitTopSpace = true,
            OmitDescentSpace = true
        };
        return view;
    }

    private XTextView2 NewMessageTextView()
    {
        XTextView2 view = new XTextView2("")
        {
            AutoSize = true,
            PaddingPct = new XThickness(10, 0),
        };
        return view;
    }

    private XTextView2 NewPrevNextTextView()
    {
        XTextView2 view = new XTextView2("")
        {
            AutoSize = true,
            PaddingPct = new XThickness(10, 0),
            TextAlign = XContentAlignment.BottomCenter,
        };
        return view;
    }

    /// <summary>
    /// Runs on theme changes and whenever ShowingBackgroundImage is set. UpdateMessageText is
    /// called because it is the only place the message background takes Theme.MessageBackColor.
    /// </summary>
    private void OnThemeColorsChanged()
    {
        UpdateStyles();
        _txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
        UpdateMessageText();
        _txtLevelTitle.ForeColor = Theme.BlindsDisplayTextColor;
        _txtTimer.ForeColor = Theme.BlindsDisplayTextColor;
        _mainBlindsView.OnThemeColorsChanged();
        _prevBlindsView.OnThemeColorsChanged();
        _nextBlindsView.OnThemeColorsChanged();
        _txtPrevBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
        _txtNextBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
        _seatingView.ForeColor = Theme.BlindsDisplayTextColor;
        _seatingView.BorderColor = Theme.MainBorderColor;
    }

    /// <summary>
    /// With a background image, the title background becomes transparent and the message,
    /// previous/next labels and previous/next blinds turn bold. The level title gets shadows and
    /// outline only in full-screen seating mode, where it carries the timer and blinds.
    /// </summary>
    private void UpdateStyles()
    {
        _txtTourneyTitle.BackColor = _showingBackgroundImage ? System.Drawing.Color.Transparent : Theme.TitleBackColor;
        _txtTourneyTitle.ForeColor = Theme.TitleTextColor;

        SetShadowOutline(_txtLevelTitle, _seatingDisplayViewModel.ShowSeatsFullScreen);
        SetShadowOutline(_txtTimer);
        SetShadowOutline(_mainBlindsView);
        SetShadowOutline(_prevBlindsView);
        SetShadowOutline(_nextBlindsView);

        _txtMessage.BoldFont = _showingBackgroundImage;
        _txtPrevBlindsLabel.BoldFont = _showingBackgroundImage;
        _txtNextBlindsLabel.BoldFont = _showingBackgroundImage;
        _prevBlindsView.BoldFont = _showingBackgroundImage;
        _nextBlindsView.BoldFont = _showingBackgroundImage;
    }

    /// <summary>
    /// When disabled, shadows and outline are switched off but OutlineColor is left as it was.
    /// </summary>
    private void SetShadowOutline(XTextView2 view, bool enabled = true)
    {
        if (enabled)
        {
            view.TextShadows = _blindsModel.ShadowsOnText;
            view.OutlineText = _blindsModel.OutlineText;
            view.OutlineColor = _blindsModel.OutlineColor;
        }
        else
        {
            view.TextShadows = false;
            view.OutlineText = false;
        }
    }

    /// <summary>
    /// Blinds views always copy the model's shadow and outline settings. They have no disabled
    /// case.
    /// </summary>
    private void SetShadowOutline(XBlindsView view)
    {
        view.TextShadows = _blindsModel.ShadowsOnText;
        view.OutlineText = _blindsModel.OutlineText;
        view.OutlineColor = _blindsModel.OutlineColor;
    }

    /// <summary>
    /// Tapping the level title always toggles full screen. Unlike the timer and message, it never
    /// starts or pauses the timer.
    /// </summary>
    private void _txtLevelTitle_Click(object? sender, XViewUIEventArgs e)
    {
        _blindsModel.ToggleFullScreen();
    }

    /// <summary>
    /// With TapTimeToStartPause on, a tap starts or pauses the timer. Otherwise it toggles full
    /// screen. The message handler below behaves the same.
    /// </summary>
    private void _txtTimer_Click(object? sender, EventArgs e)
    {
        if (_blindsModel.TapTimeToStartPause)
            _blindsModel.UserStartPause();
        else
            _blindsModel.ToggleFullScreen();
    }

    private void _txtMessage_Click(object? sender, EventArgs e)
    {
        if (_blindsModel.TapTimeToStartPause)
            _blindsModel.UserStartPause();
        else
            _blindsModel.ToggleFullScreen();
    }

    private void _prevBlindsView_Click(object? sender, EventArgs e)
    {
        // setLevelTime is computed before stepping back, because it tests the state of the level
        // being left. For example, if the timer is stopped with 900000 of 900000 ms remaining, the
        // previous level is shown and then initLevelTime runs. If the timer is running, or stopped
        // with 300000 ms left, the step happens without initLevelTime. A negative remaining time
        // counts as the idle end state.
        if (_blindsModel.TapPrevNextToChangeLevel)
        {
            /** If the timer is stopped and we are on the beginning of a level or "idle" (END),
             * prevLevelOrBreak() will show the previous level but not set the time. The simplest
             * way to do that into to check for that case and initLevelTime.
             */
            bool setLevelTime = !_blindsModel.Running &&
                 (_blindsModel.TimeRemainingMillis() == _blindsModel.LevelOrBreakMillis() ||
                 _blindsModel.TimeRemainingMillis() < 0);
            _blindsModel.prevLevelOrBreak(false);
            if (setLevelTime)
                _blindsModel.initLevelTime();
        }
        else
        {
            _blindsModel.ToggleFullScreen();
        }
    }

    private void _nextBlindsView_Click(object? sender, EventArgs e)
    {
        // Mirrors the previous-level handler. The check is made before nextLevelOrBreak changes
        // the level, and initLevelTime runs only when the timer was stopped at a level's start or
        // at the end state.
        if (_blindsModel.TapPrevNextToChangeLevel)
        {
            /** If the timer is stopped and we are on the beginning of a level or "idle" (END),
             * nextLevelOrBreak() will show the next level but not set the time. The simplest
             * way to do that into to check for that case and initLevelTime.
             */
            bool setLevelTime = !_blindsModel.Running &&
                 (_blindsModel.TimeRemainingMillis() == _blindsModel.LevelOrBreakMillis() ||
                 _blindsModel.TimeRemainingMillis() < 0);
            _blindsModel.nextLevelOrBreak(false);
            if (setLevelTime)
                _blindsModel.initLevelTime();
        }
        else
        {
            _blindsModel.ToggleFullScreen();
        }
    }

    private void _blindsModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Names are matched literally, including the leading '#' in "#BlindSchedule". Any property
        // not listed is ignored. OutlineText and OutlineColor share one handler, since
        // UpdateStyles reapplies both.
        switch (e.PropertyName)
        {
            case "ShowMainTitle":
                OnBlindsModelShowMainTitleChanged();
                break;
            case "ShowCurrentLevelNumber":
                OnBlindsModelShowCurrentLevelNumberChanged();
                break;
            case "ShowPrevNextBlinds":
                OnBlindsModelShowPrevNextBlindsChanged();
                break;
            case "ShowUpcomingBreaks":
                OnBlindsModelShowUpcomingBreaksChanged();
                break;
            case "ShadowsOnText":
                OnBlindsModelShadowsOnTextChanged();
                break;
            case "OutlineText":
                OnBlindsModelOutlinedTextChanged();
                break;
            case "OutlineColor":
                OnBlindsModelOutlinedTextChanged();
                break;
            case "#BlindSchedule":
                OnBlindsModelBlindScheduleChanged();
                break;
            case "MainMessageText":
                OnBlindsModelMessageTextChanged();
                break;
            case "CurrentLevel":
                OnBlindsModelCurrentLevelChanged();
                break;
            case "IsOnBreak":
                OnBlindsModelIsOnBreakChanged();
                break;
            case "UseLevelLengthsFromSchedule":
                UpdateBlindsViews();
                break;
            case "LevelMinutes":
                UpdateBlindsViews();
                break;
        }
    }

    /// <summary>
    /// Runs every per-property handler once inside one SuspendLayout/ResumeLayout pair, so the
    /// initial state is laid out in a single pass. No outline handler is called because the shadows
    /// handler's UpdateStyles already applies the outline settings. UpdateBlindsViews runs several
    /// times here, which costs time but gives the same result.
    /// </summary>
    private void OnBlindsModelAllChanged()
    {
        SuspendLayout();
        OnBlindsModelShowMainTitleChanged();
        OnBlindsModelShowCurrentLevelNumberChanged();
        OnBlindsModelShowPrevNextBlindsChanged();
        OnBlindsModelShowUpcomingBreaksChanged();
        OnBlindsModelShadowsOnTextChanged();
        OnBlindsModelMessageTextChanged();
        OnBlindsModelBlindScheduleChanged();
        OnBlindsModelCurrentLevelChanged();
        OnBlindsModelIsOnBreakChanged();

        UpdateChildBlindsViews();
        ResumeLayout();
    }

    private void OnBlindsModelShadowsOnTextChanged()
    {
        UpdateStyles();
    }

    private void OnBlindsModelOutlinedTextChanged()
    {
        UpdateStyles();
    }

    private void OnBlindsModelBlindScheduleChanged()
    {
        UpdateBlindsViews();
    }

    private void OnBlindsModelMessageTextChanged()
    {
        UpdateMessageText();
    }

    /// <summary>
    /// A level change affects both the level number in the message and all three blinds views.
    /// Suspending layout lets both updates land in one layout pass.
    /// </summary>
    private void OnBlindsModelCurrentLevelChanged()
    {
        SuspendLayout();
        UpdateMessageText();
        UpdateBlindsViews();
        ResumeLayout();
    }

    private void OnBlindsModelIsOnBreakChanged()
    {
        UpdateBlindsViews();
    }

    private void OnBlindsModelShowMainTitleChanged()
    {
        UpdateRowHeight_MainTitle();
    }

    private void OnBlindsModelShowCurrentLevelNumberChanged()
    {
        UpdateMessageText();
    }

    private void OnBlindsModelShowPrevNextBlindsChanged()
    {
        ShowHidePrevNextBlindsAndSeating();
    }

    private void OnBlindsModelShowUpcomingBreaksChanged()
    {
        UpdateBlindsViews();
    }

    private void _blindsModel_BlindsChanged(object? sender, XBlindEventArgs e)
    {
        UpdateBlindsViews();
    }

    /// <summary>
    /// Only the chip-value formatting properties matter here. They change how amounts are printed,
    /// so the child blinds views are refreshed. In full-screen seating mode the level-title row is
    /// rebuilt too, because it contains the blinds text.
    /// </summary>
    private void BlindSchedule_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // If the assertion helper reports the model missing, the handler returns without touching
        // any views.
        if (!XLog.AssertNotNull(_blindsModel, "BlindsModel", "BlindSchedule_PropertyChanged"))
            return;

        switch (e.PropertyName)
        {
            case "FormatChipValuesAsCurrency":
            case "FormatChipValuesAs100ths":
                UpdateChildBlindsViews();
                if (_seatingDisplayViewModel.ShowSeatsFullScreen)
                    UpdateRow_LevelTitle();
                break;
        }
    }

    private void UpdateChildBlindsViews()
    {
        _mainBlindsView.Update();
        _prevBlindsView.Update();
        _nextBlindsView.Update();
    }

    private void OnTimerTextChanged()
    {
        _txtTimer.Text = _blindsDisplayViewModel.TimerText;
        // In full-screen seating mode the level title embeds the timer text, so it is rebuilt on
        // every TimerText change.
        if (_seatingDisplayViewModel.ShowSeatsFullScreen)
            UpdateRow_LevelTitle();
    }

    /// <summary>
    /// Combines the optional level number with the model's main message. For example, level number
    /// shown, CurrentLevel 3 and message "Rebuys close" give the timer_level text, then " 3 -
    /// Rebuys close". The highlight background is applied only when a main message exists; the
    /// level number alone stays on a transparent background.
    /// </summary>
    private void UpdateMessageText()
    {
        string message = "";
        if (_blindsModel.ShowCurrentLevelNumber)
        {
            message = Lang.GetString(LangStringId.timer_level) + " " + _blindsModel.CurrentLevel;
        }
        if (_blindsModel.MainMessageText.Length > 0)
        {
            if (message.Length > 0)
                message += " - ";
            message += _blindsModel.MainMessageText;
            _txtMessage.BackColor = Theme.MessageBackColor;
        }
        else
        {
            _txtMessage.BackColor = System.Drawing.Color.Transparent;
        }
        _txtMessage.Text = message;
    }

    void UpdateBlindsViews()
    {
        // An empty schedule leaves every blinds view and label as it was, because there is no
        // current blind to show.
        if (_blindsModel == null || _blindsModel.BlindSchedule.BlindsCount == 0)
            return;

        // ResumeLayout sits in finally so layout is always resumed. Exceptions are logged and not
        // rethrown, leaving whatever views were already updated.
        SuspendLayout();
        try
        {
            XBlind currentMainBlind = _blindsModel.getCurrentBlind();
            XBlind? prevBlind = _blindsModel.getPreviousBlind();
            XBlind? nextBlind = _blindsModel.getNextBlind();

            // The level-title row depends on the same level and break state, so it is refreshed
            // together with the blinds.
            UpdateRow_LevelTitle();

            // While on break, the main view shows the current blind as a break, with its custom
            // break message when one is set and not blank. The previous panel then shows that same
            // blind, titled by its level, instead of getPreviousBlind's result.
            if (_blindsModel.IsOnBreak)
            {
                string? nextTextOverride = null;
                if (currentMainBlind.SetBreakMessage && !string.IsNullOrWhiteSpace(currentMainBlind.BreakMessage))
                    nextTextOverride = currentMainBlind.BreakMessage;
                _mainBlindsView.ShowAsBreak(currentMainBlind, "", nextTextOverride);
                // no preious blinds, on break
                prevBlind = currentMainBlind;
            }
            else
            {
                // A custom level message takes priority. If SetLevelMessage is on but the message
                // is blank, nothing is shown, not even upcoming-break text, because of the
                // else-if. BreakMinutes is truncated: 15 replaces "%" with "15", while 0.5 becomes
                // 0 and falls through to the generic upcoming-break text.
                string? currentMessage = null;
                if (currentMainBlind.SetLevelMessage)
                {
                    if (!string.IsNullOrWhiteSpace(currentMainBlind.LevelMessage))
                        currentMessage = currentMainBlind.LevelMessage;
                }
                else if (_blindsModel.ShowUpcomingBreaks && currentMainBlind.HasBreak)
                {
                    int breakMinutes = (int)_blindsModel.BreakMinutes;
                    if (currentMainBlind.BreakLengthIsIndefinite)
                        currentMessage = Lang.GetString(LangStringId.timer_upcoming_break_indefinite);
                    else if (breakMinutes >= 1)
                        currentMessage = Lang.GetString(LangStringId.timer_upcoming_break_minutes).Replace("%", breakMinutes.ToString());
                    else
                        currentMessage = Lang.GetString(LangStringId.timer_upcoming_break);
                }
                _mainBlindsView.ShowWithMessage(currentMainBlind, currentMessage);
            }

            // previous blind
            if (prevBlind == null)
            {
                _prevBlindsView.Show(null);
            }
            else
            {
                string prevTitle = _blindsModel.BlindSchedule.GetLevelTitle(prevBlind.Level);
                _prevBlindsView.ShowWithTitleAndMessage(prevBlind, prevTitle, null);
            }

            // next blind; if we are currently on break, use just the break continuation text as the "next"
            if (!_blindsModel.IsOnBreak && currentMainBlind.HasBreak)
            {
                string nextBreakTitle = _blindsModel.BlindSchedule.GetBreakTitle(currentMainBlind.Level);
                string? nextTextOverride = null;
                if (currentMainBlind.SetBreakMessage && !string.IsNullOrWhiteSpace(currentMainBlind.BreakMessage))
                    nextTextOverride = currentMainBlind.BreakMessage;
                else if (nextBlind != null)
                {
                    if (nextBlind.HasAnte)
                        nextTextOverride = $"{nextBlind.FormattedSmallBigBlindsText} {nextBlind.FormattedAnteText}";
                    else
                        nextTextOverride = nextBlind.FormattedSmallBigBlindsText;
                }
                _nextBlindsView.ShowAsBreak(currentMainBlind, nextBreakTitle, nextTextOverride);
            }
            else if (nextBlind == null)
            {
                _nextBlindsView.Show(null);
            }
            else
            {
                string nextTitle = _blindsModel.BlindSchedule.GetLevelTitle(nextBlind.Level);
                // The next level gets its break text only when upcoming breaks are enabled and
                // that level has a break.
                string nextMessage = _blindsModel.ShowUpcomingBreaks && nextBlind.HasBreak ? nextBlind.BreakTextForTimer : "";
                _nextBlindsView.ShowWithTitleAndMessage(nextBlind, nextTitle, nextMessage);
            }

            // A label is blanked when its panel has no blind. While on break the previous label is
            // always shown, since prevBlind was set to the current blind.
            _txtPrevBlindsLabel.Text = prevBlind == null ? "" : Lang.GetString(LangStringId.timer_previous);
            _txtNextBlindsLabel.Text = nextBlind == null ? "" : Lang.GetString(LangStringId.timer_next);
        }
        catch (Exception e)
        {
            XLog.Error(e);
        }
        finally
        {
            ResumeLayout();
        }
    }

    public override System.Drawing.Rectangle ViewRect
    {
        get => base.ViewRect;
        set
        {
            // Horizontal orientation switches all three blinds views to single-line mode. This is
            // set before the base rectangle is assigned.
            bool single = XPlatform.DeviceOrientation == XOrientation.Horizontal;
            _mainBlindsView.SingleLine = single;
            _prevBlindsView.SingleLine = single;
            _nextBlindsView.SingleLine = single;
            base.ViewRect = value;
        }
    }

    public override void OnSizeChanged()
    {
        base.OnSizeChanged();
        // The seating view is asked to lay out again after each size change.
        _seatingView.RequiresLayout();
    }

    /// Shows and hides Prev/Next blinds and seat when setting changes
    private void OnReplacePreviousNextBlindsChanged()
    {
        UpdateRowHeight_PrevNextBlindsAndSeating();
    }

    /// <summary>
    /// Both seating flags can change which rows are visible, so all row heights are recomputed.
    /// </summary>
    private void OnIsShowingSeatsChanged()
    {
        UpdateRowHeights();
    }

    private void ShowHidePrevNextBlindsAndSeating()
    {
        UpdateRowHeight_PrevNextBlindsAndSeating();
    }

    private void OnShowSeatsFullScreenChanged()
    {
        UpdateRowHeights();
    }

    /// <summary>
    /// Relative row heights. Main blinds reuse the timer height of 25, and the previous/next row
    /// uses 18. With both titles shown, the normal layout sums to 6 + 8 + 25 + 6 + 25 + 18 = 88,
    /// and full-screen seating sums to 6 + 8 + 74 = 88.
    /// </summary>
    private const int RowHeight_TimerView = 25;
    private const int RowHeight_MessageView = 6;
    private const int RowHeight_LevelTitleView = 8;
    private const int RowHeight_MainTitleView = 6;

    private void UpdateRowHeights()
    {
        SuspendLayout();
        // The two branches differ only in the timer, message and main-blinds rows, which collapse
        // to 0 in full-screen seating mode. That mode shows the timer and blinds in the
        // level-title row.
        if (_seatingDisplayViewModel.ShowSeatsFullScreen)
        {
            UpdateRowHeight_MainTitle();
            UpdateRow_LevelTitle();
            SetRowHeight(_rowTimer, 0);
            SetRowHeight(_rowMessage, 0);
            SetRowHeight(_rowMainBlinds, 0);
            UpdateRowHeight_PrevNextBlindsAndSeating();
        }
        else
        {
            UpdateRowHeight_MainTitle();
            UpdateRow_LevelTitle();
            SetRowHeight(_rowTimer, RowHeight_TimerView);
            SetRowHeight(_rowMessage, RowHeight_MessageView);
            SetRowHeight(_rowMainBlinds, RowHeight_TimerView);
            UpdateRowHeight_PrevNextBlindsAndSeating();
        }
        ResumeLayout();
    }

    private void UpdateRowHeight_MainTitle()
    {
        SetRowHeight(_rowMainTitle, _blindsModel.ShowMainTitle ? RowHeight_MainTitleView : 0);
    }

    private void UpdateRow_LevelTitle()
    {
        string title;
        // A current level past the end of the schedule, for example level 11 of 10 blinds, gives
        // an empty title, and the row collapses below.
        if (_blindsModel.BlindSchedule.BlindsCount < _blindsModel.CurrentLevel)
        {
            title = "";
        }
        else if (_seatingDisplayViewModel.ShowSeatsFullScreen)
        {
            XBlind currentMainBlind = _blindsModel.getCurrentBlind();
            // Full-screen title: the timer text, four spaces, then the current blinds on one line.
            // It is centered and keeps shadows and outline because it replaces the large timer and
            // blinds.
            title = _blindsDisplayViewModel.TimerText + "    " + currentMainBlind.getBlindsTextSingleLine();
            // If showing at the top, show the blinds text in center at the top; we no longer hide
            // the center blinds
            _txtLevelTitle.TextAlign = XContentAlignment.MiddleCenter;
            _txtLevelTitle.OmitDescentSpace = false;
            SetShadowOutline(_txtLevelTitle);
        }
        else
        {
            XBlind currentMainBlind = _blindsModel.getCurrentBlind();
            // Normal title: the break or level title from the schedule, bottom-aligned toward the
            // timer, without shadow or outline.
            if (_blindsModel.IsOnBreak)
                title = _blindsModel.BlindSchedule.GetBreakTitle(currentMainBlind.Level);
            else
                title = _blindsModel.BlindSchedule.GetLevelTitle(currentMainBlind.Level);
            _txtLevelTitle.TextAlign = XContentAlignment.BottomCenter;
            _txtLevelTitle.OmitDescentSpace = true;
            SetShadowOutline(_txtLevelTitle, false);
        }
        // An empty title hides its row completely rather than leaving a blank band.
        if (string.IsNullOrEmpty(title))
        {
            _txtLevelTitle.Text = "";
            SetRowHeight(_rowLevelTitle, 0);
        }
        else
        {
            _txtLevelTitle.Text = title;
            SetRowHeight(_rowLevelTitle, RowHeight_LevelTitleView);
        }
    }

    private void UpdateRowHeight_PrevNextBlindsAndSeating()
    {
        SuspendLayout();
        // In full-screen seating mode the seating row takes the fixed height 74 and the
        // previous/next row is hidden, whatever ShowPrevNextBlinds says.
        if (_seatingDisplayViewModel.ShowSeatsFullScreen)
        {
            // hide prev/next
            SetRowHeight(_rowPrevNextBlinds, 0);

            // show seats full screen
                SetRowHeight(_rowSeating, 74);
                _seatingView.Visible = true;
                _seatingView.RequiresLayout();
        }
        else
        {
            bool isShowingSeating = _seatingDisplayViewModel.IsShowingSeats;
            bool showPrevNextBlinds;
            // Seating replaces the previous/next panel only when seats are showing and the replace
            // option is on. Otherwise the panel follows ShowPrevNextBlinds, so both rows can be
            // visible at once.
            if (isShowingSeating &&
                _blindsModel.Seating.SeatDisplayReplacePreviousNextBlinds)
            {
                showPrevNextBlinds = false;
            }
            else
            {
                showPrevNextBlinds = _blindsModel.ShowPrevNextBlinds;
            }

            SetRowHeight(_rowPrevNextBlinds, showPrevNextBlinds ? 18 : 0);
            SetRowHeight(_rowSeating, isShowingSeating ? -1 : 0);
            _seatingView.Visible = isShowingSeating;
            if (isShowingSeating)
                _seatingView.RequiresLayout(); // needed, e.g., after a rotation
        }
        ResumeLayout();
    }
}
