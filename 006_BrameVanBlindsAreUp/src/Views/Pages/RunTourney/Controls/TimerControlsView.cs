/*
 * Builds the tournament timer control strip and keeps it in step with the blinds model. The
 * constructor creates five XControlButton instances, lays them out in nested tables, and routes
 * their clicks to user actions on the blinds model. It also listens for PropertyChanged to update
 * button text, type and enabled state. Reset either acts at once or, when confirmation is enabled,
 * shows a dialog whose clicked button index selects a level or tournament reset. XControlButton
 * turns a button type into a colour, gradient setting and drawn icon whenever that type changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Color = System.Drawing.Color;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.RunTourney;


namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney.Controls;


public class TimerControlsView : XTableLayoutView
{
    #region Ctor

    public TimerControlsView (XPagesViewModel controlsViewModel)
    {
        _controlsViewModel      = controlsViewModel;
        _blindsModel            = controlsViewModel.BlindsModel;

        // Button font sizes scale the view's own FontSize; for a FontSize of 20, Start is 26, Prev
        // and Next are 24, Reset is 20 and the mode button is 18.
        var fontSize            = this.FontSize;
        var playPauseFontScale  = 1.3f;
        var prevNextFontScale   = 1.2f;
        var resetButtonFontSize = fontSize * 1f;
        var modeButtonFontSize  = fontSize * .9f;

        _btnStartPause          = new XControlButton ("Start", fontSize * playPauseFontScale, XControlButton.XButtonType.Start);
        // Prev and Next get no text and show only their icons; the mode button starts empty and
        // gets its text from PrevNextMode in UpdateButtons.
        _btnPrevLevel           = new XControlButton (null, fontSize * prevNextFontScale,  XControlButton.XButtonType.Prev);
        _btnNextLevel           = new XControlButton (null, fontSize * prevNextFontScale,  XControlButton.XButtonType.Next);
        _btnPrevNextMode        = new XControlButton ("", modeButtonFontSize,              XControlButton.XButtonType.PrevNextMode);
        _btnReset               = new XControlButton ("Reset", resetButtonFontSize,        XControlButton.XButtonType.Reset);

        var borderSize          = 1;
        _btnStartPause.Padding  = new (0, 8);
        _btnPrevLevel.Margins   = new (borderSize, borderSize, 0, 0);
        _btnNextLevel.Margins   = new (0, borderSize, borderSize, 0);
        _btnPrevNextMode.Margins= new (borderSize, 0, borderSize, borderSize);

        _btnPrevLevel.PaddingAll= 5;
        _btnNextLevel.PaddingAll= 5;
        _btnReset.Padding       = new (8, 4);

        _btnPrevLevel.Borders   = new (1, 1, 1, 0);
        _btnNextLevel.Borders   = new (0, 1, 1, 0);
        _btnPrevNextMode.Borders= new (1, 1, 1, 1);

        // Prev and Next sit side by side in equal columns, and that pair sits above the mode
        // button in a two-row group placed in the middle column.
        var prevNextButtons         = new XTableLayoutView { FillParent = true };
        prevNextButtons.SetCellView (0, 0, _btnPrevLevel);
        prevNextButtons.SetCellView (0, 1, _btnNextLevel);
        prevNextButtons.SetAllColumnWidths (1);

        var prevNextGroup           = new XTableLayoutView { FillParent = true };
        prevNextGroup.SetCellView (0, 0, prevNextButtons);
        prevNextGroup.SetCellView (1, 0, _btnPrevNextMode);
        prevNextGroup.SetRowHeights (3, 2);

        // Outer row: Start/Pause, the prev/next group and Reset in three columns, with Reset
        // centred in its cell.
        this.SetCellView            (0, 0, _btnStartPause);
        this.SetCellView            (0, 1, prevNextGroup);
        this.SetCellView            (0, 2, _btnReset);
        this.SetCellAlignment       (_btnReset, XContentAlignment.MiddleCenter);

        this.SetColumnWidths        (2, 3, 2);

        // The handler updates only the buttons tied to the property that changed; Reset's enabled
        // state is kept by its own binding below.
        _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
        // Reset is disabled while the clock runs; BindAndRunNow also applies this at once.
        _btnReset   .BindAndRunNow (_blindsModel, nameof (_blindsModel.Running), () => 
        { _btnReset.Enabled = !_blindsModel.Running; });

        _btnStartPause.Click    += (s,e) => _blindsModel.UserStartPause();
        _btnPrevLevel.Click     += (s,e) => _blindsModel.UserPrevious();
        _btnNextLevel.Click     += (s,e) => _blindsModel.UserNext();
        _btnPrevNextMode.Click  += (s,e) => _blindsModel.CyclePrevNextMode();
        _btnReset.Click         += _btnReset_Click;

        WidthFillParent         = true;
        Margins                 = new (2, 0);
        BordersAll              = 1;
        BorderColor             = Theme.MainBorderColor;
        BorderCornerRadius      = 6;
        PaddingAll              = 4;
        BackColor               = Theme.ControlsBackColorDark;

        // Sets the start/pause, prev/next and mode buttons from the current model state, since
        // PropertyChanged reports only later changes.
        UpdateButtons();
    }

    private void _btnReset_Click (object? sender, XViewUIEventArgs e)
    {
        // With confirmation, the dialog's handler chooses the reset; without it, alarm sounds are
        // stopped before UserReset.
        if (_blindsModel.EnableResetConfirmation)
            ShowResetConfirmationBox();
        else
        {
            _blindsModel.AlarmOps.StopAlarmSounds();
            _blindsModel.UserReset();
        }
    }

    private void _blindsModel_PropertyChanged (object? sender, PropertyChangedEventArgs e)
    {
        // CurrentLevel and the literal "#BlindSchedule" both refresh Prev/Next enablement;
        // PrevNextMode refreshes that and the mode button text. Other property names are ignored.
        if (e.PropertyName == nameof (XBlindsModel.Running))
            UpdateStartPauseButton();
        else if (e.PropertyName == nameof (XBlindsModel.CurrentLevel) ||
                 e.PropertyName == "#BlindSchedule")
            UpdatePrevNextButtonsStates();
        else if (e.PropertyName == nameof (XBlindsModel.PrevNextMode))
        {
            UpdatePrevNextButtonsStates();
            UpdatePrevNextModeButton();
        }
    }

    #endregion

    #region Control Properties

    private XPagesViewModel _controlsViewModel;
    private XBlindsModel    _blindsModel;

    private XControlButton  _btnStartPause;
    private XControlButton  _btnPrevLevel;
    private XControlButton  _btnNextLevel;
    private XControlButton  _btnPrevNextMode;
    private XControlButton  _btnReset;

    #endregion

    #region Methods

    #region Update Control Views

    private void UpdateButtons()
    {
        UpdateStartPauseButton();
        UpdatePrevNextButtonsStates();
        UpdatePrevNextModeButton();
    }

    private void UpdateStartPauseButton()
    {
        // Logs through XLog and does nothing if the button or the model is missing.
        if (!XLog.Assert (_btnStartPause != null && _blindsModel != null, nameof (UpdateStartPauseButton), nameof (UpdateStartPauseButton)))
            return;

        // Text and ButtonType change together, so the icon and colour follow the running state.
        if (!_blindsModel.Running)
        {
            _btnStartPause.Text         = "Start"; 
            _btnStartPause.ButtonType   = XControlButton.XButtonType.Start;
        }
        else
        {
            _btnStartPause.Text         = "Pause"; 
            _btnStartPause.ButtonType   = XControlButton.XButtonType.Pause;
        }
    }

    private void UpdatePrevNextButtonsStates()
    {
        // Returns quietly while any of these is unset.
        if (_btnPrevLevel == null || _btnNextLevel == null || _blindsModel == null)
            return;

        // Each button is enabled according to the model's CanGoToPrev and CanGoToNext.
        _btnPrevLevel.Enabled   = _blindsModel.CanGoToPrev();
        _btnNextLevel.Enabled   = _blindsModel.CanGoToNext();
    }

    private void UpdatePrevNextModeButton()
    {
        if (_btnPrevNextMode == null || _blindsModel == null)
            return;

        _btnPrevNextMode.Text   = _blindsModel.PrevNextMode;
    }

    #endregion

    #region Reset Confirmation Box

    private void ShowResetConfirmationBox()
    {
        var rbox =  new XLib.Views.XMessageBox();
        rbox.Caption = "Reset Confirmation";
        // The Display Settings hint is appended to whichever prompt is shown.
        var s = "\n\n(You can turn off this message on the Display Settings screen.)";

        // The Time and the Tournament can be reset separately
        if (!_blindsModel.ResetWillRestartTournament())
        {
            // Three buttons: index 0 resets the level, 1 resets the tournament and 2 cancels; the
            // accept and cancel indexes point at the first and last.
            rbox.Text                   = "Are you sure you want to Reset the Current Level or the Tournament?" + s;
            rbox.CustomButtons          = new[] { "Reset\nLevel", "Reset\nTournament", "Cancel" };
            rbox.CustomAcceptButtonIndex= 0;
            rbox.CustomCancelButtonIndex= 2;
            rbox.CustomButtonClicked    += ResetTimeAndTournamentMessageBox_CustomButtonClicked;
        }
        else
        {
            // Two buttons: index 0 resets the tournament and index 1 cancels.
            rbox.Text                   = "Are you sure you want to Reset the Tournament?" + s;
            rbox.CustomButtons          = new[] { "Reset\nTournament", "Cancel" };
            rbox.CustomAcceptButtonIndex= 0;
            rbox.CustomCancelButtonIndex= 1;
            rbox.CustomButtonClicked    += ResetTournamentMessageBox_CustomButtonClicked;
        }
        // The choice is handled in the CustomButtonClicked handler attached above, which reads the
        // clicked index from the sender.
        rbox.Show();
    }

    private void ResetTimeAndTournamentMessageBox_CustomButtonClicked (object? sender, EventArgs e)
    {
        // The sender is expected to be the dialog; otherwise XLog logs the problem and nothing is
        // reset.
        var rbox = sender as XMessageBox;
        if (!XLog.AssertNotNull (rbox, "resetMessageBox", nameof (ResetTimeAndTournamentMessageBox_CustomButtonClicked)))
            return;
        
        // Index 2 (Cancel) and any other index fall through with no reset.
        if (rbox.CustomButtonClickedIndex == 0)
            _blindsModel.UserResetLevel();
        else if (rbox.CustomButtonClickedIndex == 1)
            _blindsModel.UserResetTournament();
    }

    /// <summary>
    /// This box is shown when a reset will restart the tournament anyway. Index 0 is its "Reset
    /// Tournament" button and calls UserResetTournament; Cancel (1) does nothing.
    /// </summary>
    private void ResetTournamentMessageBox_CustomButtonClicked (object? sender, EventArgs e)
    {
        var rbox = sender as XMessageBox;
        if (!XLog.AssertNotNull (rbox, "resetMessageBox", nameof (ResetTournamentMessageBox_CustomButtonClicked)))
            return;
        
        if (rbox.CustomButtonClickedIndex == 0)
            _blindsModel.UserResetTournament();
    }

    #endregion

    #endregion
}

//-----------------------------------------------------------------------------
public class XControlButton : XCustomButton
{
    /// <summary>
    /// The field is set directly and OnButtonTypeChanged is called explicitly, because the
    /// ButtonType setter skips unchanged values and a Normal button would otherwise never be
    /// styled.
    /// </summary>
    public XControlButton (string? text, float fontSize, XButtonType buttonType)
    {
        Text                = text;
        FontSize            = fontSize;
        MarginsAll          = 1;
        PaddingAll          = 0;
        _buttonType         = buttonType;

        OnButtonTypeChanged();
    }

    public enum XButtonType
    {
        Normal,
        Start,              
        Pause,              
        Prev,               
        Next,               
        PrevNextMode,       
        Reset,              
        LevelLength,        
        Schedule,           
        Image,              
    }

    public XButtonType  ButtonType
    {
        get => _buttonType;
        set
        {
            // Assigning the current type does nothing, so restyling runs only on a real change.
            if (_buttonType == value)
                return;

            _buttonType = value;
            OnButtonTypeChanged();
        }
    }

    /// <summary>
    /// Picks colour, border colour, gradient and icon for the current type, then applies them in
    /// one batch between SuspendLayout and ResumeLayout. Defaults are a light gray border, gradient
    /// on, no icon and TopCenter icon alignment.
    /// </summary>
    protected virtual void OnButtonTypeChanged()
    {
        SuspendLayout();

        Color       buttonColor;
        Color       buttonBorderColor = Color.LightGray;
        bool        enableGradient  = true;
        XViewDrawMethod? iconDrawMethod = null;
        XContentAlignment iconAlignment = XContentAlignment.TopCenter;

        if (_buttonType == XButtonType.Normal)
            buttonColor     = XCustomButton.DefaultButtonColor;
        else if (_buttonType == XButtonType.Start)
        {
            buttonColor     = Color.LimeGreen;
            iconDrawMethod  = XIconDrawMethods.DrawIconStart;
            // Start, PrevNextMode and Reset also set the font bold.
            Font.Bold       = true;
        }
        else if (_buttonType == XButtonType.Pause)
        {
            buttonColor     = Color.Gold;
            iconDrawMethod  = XIconDrawMethods.DrawIconPause;
        }
        else if (_buttonType == XButtonType.Prev)
        {
            buttonColor     = Color.LightBlue;
            iconDrawMethod  = XIconDrawMethods.DrawIconPrev;
        }
        else if (_buttonType == XButtonType.Next)
        {
            buttonColor     = Color.LightBlue;
            iconDrawMethod  = XIconDrawMethods.DrawIconNext;
        }
        else if (_buttonType == XButtonType.PrevNextMode)
        {
            buttonColor     = Color.LightBlue;
            Font.Bold       = true;
        }
        else if (_buttonType == XButtonType.Reset)
        {
            buttonColor     = Color.LightCoral;
            iconDrawMethod  = XIconDrawMethods.DrawIconReset;
            Font.Bold       = true;
        }
        else if (_buttonType == XButtonType.LevelLength)
        {
            buttonColor     = Color.LightBlue;
        }
        else if (_buttonType == XButtonType.Schedule)
        {
            buttonColor     = Color.LightBlue;
        }
        else if (_buttonType == XButtonType.Image)
        {
            // Image buttons draw no background: transparent colour and border, with the gradient
            // off.
            enableGradient  = false;
            buttonColor     = Color.Transparent;
            buttonBorderColor = Color.Transparent;
        }
        else
        {
            // A value outside the enum's named members is logged as an internal error and falls
            // back to the default button colour.
            XLog.InternalError ($"_buttonType {_buttonType}");
            buttonColor     = XCustomButton.DefaultButtonColor;
        }

        ButtonColor         = buttonColor;
        GradientButton      = enableGradient;
        ImageDrawMethod     = iconDrawMethod;
        ImageAlignment      = iconAlignment;
        ButtonBorderColor   = buttonBorderColor;

        ResumeLayout();
    }

    /// <summary>
    /// Holds Normal, the enum's first member, until the constructor sets it.
    /// </summary>
    private XButtonType _buttonType;
}
