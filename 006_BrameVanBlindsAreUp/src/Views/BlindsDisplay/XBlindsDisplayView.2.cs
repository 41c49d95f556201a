using System;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.XRelationalPoker;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Models.XRelationalPoker;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels.BlindsDisplay;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
    using Sidebars;

    using MainDisplay;

    /// <summary>
    /// This is the view corresponding to the application's main display panel. The main display panel 
    /// continuously displays the following information:
    /// 
    ///     1) The title
    ///     2) The time remaining for the current level
    ///     3) The current level number and an optional message (e.g., "Game starts in 15 minutes!")
    ///     4) The current blinds, as well as the previous and next blinds
    ///     
    ///  Additionally, the following events can occur on the main display panel:
    ///  
    ///     1) Tapping the timer or the message can start/pause the blinds
    ///     2) Tapping the previous/next blinds can change the current level
    ///     3) Tapping or swiping can toggle full screen
    /// </summary>
    public partial class XBlindsDisplayView : XTableLayoutView
    {
        public XBlindsDisplayView(XBlindsDisplayViewModel viewModel, XPagesViewModel controlsViewModel) : base("#BlindsDisplayView")
        {
            //
            // Set sidebar widths
            //
            SidebarDisplayWeightsHorizontal = new float[]
            {
                0.5f,
                0.75f,
                1.25f,
                1.75f
            };
            SidebarDisplayWeightsVertical = new float[]
            {
                0.75f,
                1.25f,
                1.75f,
                2.25f
            };

            LeftRightPadding = new XThickness(5, 0);

            FillParent = true;

            EnableDragEvents = true;


            //
            // Create left and right sidebar views
            //
            _sidebarManager = new SidebarManager(controlsViewModel, this);

            _leftSidebarView = _sidebarManager.CreateSidebarView(SidebarPosition.Left);
            _rightSidebarView = _sidebarManager.CreateSidebarView(SidebarPosition.Right);

            //
            // Main display view elements
            //
            _txtTitle = NewTitleTextView();

            _txtTimer = NewTimerTextView();

            _txtMessage = NewMessageTextView();

            _currentBlindsView = new XBlindsView("#" + nameof(_currentBlindsView))
            {
                BoldFont = true
            };

            _layoutPrevNextBlinds = new XTableLayoutView("#" + nameof(_layoutPrevNextBlinds))
            {
                Padding = new XThickness(5, (int)(DefaultFontSize / 2.0f), 5, 0)
            };

            _txtPrevBlindsLabel = NewPrevNextTextView("Previous");

            _prevBlindsView = new XBlindsView("#" + nameof(_prevBlindsView));

            _txtNextBlindsLabel = NewPrevNextTextView("Next");

            _nextBlindsView = new XBlindsView("#" + nameof(_nextBlindsView));

            // Two rows weighted 1 to 3 (label above blinds) and three columns weighted 5, 1 and 5.
            // The narrow middle column separates previous from next.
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


            _layoutBlindsDisplay = new XTableLayoutView("#" + nameof(_layoutBlindsDisplay))
            {
                FillParent = true
            };
            
            _layoutBlindsDisplay.RowCount = 5;
            _layoutBlindsDisplay.ColumnCount = 1;

            // A single column holds every row of the main display.
            _layoutBlindsDisplay.SetColumnWidth(0, -2);

            // Rows are filled in order 0 to 4. The title row (0) and the previous/next row (4) are
            // later resized by index, so the order must stay in step with those handlers.
            int row = 0;
            SetRow(_layoutBlindsDisplay, row++, _txtTitle            , 5.0f);
            SetRow(_layoutBlindsDisplay , row++ , _txtTimer          , 25.0f);
            SetRow(_layoutBlindsDisplay , row++ , _txtMessage        , 6.0f);
            SetRow(_layoutBlindsDisplay , row++ , _currentBlindsView , 25.0f);
            SetRow(_layoutBlindsDisplay , row++ , _layoutPrevNextBlinds, 18.0f);


            RowCount = 1;
            ColumnCount = 2;

            SetColumnWidth(0, 0.0f);
            SetColumnWidth(1, 1.0f);
            SetColumnWidth(2, 0.0f);

            SetCellView(0, 0, _leftSidebarView);
            SetCellView(0, 1, _layoutBlindsDisplay);
            SetCellView(0, 2, _rightSidebarView);


            // The view model is assigned only after every child view exists, because its handlers
            // write to them. UpdateStyles follows because it reads _blindsModel.
            ViewModel = viewModel;
            UpdateStyles();

            _txtTimer.Click += _txtTimer_Click;
            _txtMessage.Click += _txtMessage_Click;

            _txtPrevBlindsLabel.Click += _prevBlindsView_Click;
            _prevBlindsView.Click += _prevBlindsView_Click;
            _txtNextBlindsLabel.Click += _nextBlindsView_Click;
            _nextBlindsView.Click += _nextBlindsView_Click;
            Click += XBlindsDisplayView_Click;

            Theme.ColorsChanged += new XVoidMethod(OnThemeColorsChanged);
            // Called once so that the initial colours are applied without waiting for a theme
            // change.
            OnThemeColorsChanged();

            // Sidebar visibility changes re-run the column weighting. The call afterwards applies
            // it once at startup.
            Bind(_leftSidebarView, nameof(Visible), OnBlindsModelSidebarsChanged);
            Bind(_rightSidebarView, nameof(Visible), OnBlindsModelSidebarsChanged);
            OnBlindsModelSidebarsChanged();
        }

        private void OnThemeColorsChanged()
        {
            BackColor = Theme.BlindsDisplayBackColor;

            // Over a background image the title is transparent so that the image shows through.
            _txtTitle.BackColor = _showingBackgroundImage ? Color.Transparent : Theme.TitleBackColor;
            _txtTitle.ForeColor = Theme.TitleTextColor;

            _txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
            // The message background colour comes from the theme, so the message is rebuilt here
            // as well.
            UpdateMessageText();

            _txtTimer.ForeColor = Theme.BlindsDisplayTextColor;

            _currentBlindsView.OnThemeColorsChanged();
            _prevBlindsView.OnThemeColorsChanged();
            _nextBlindsView.OnThemeColorsChanged();

            _txtPrevBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
            _txtNextBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;

            UpdateStyles();
        }

        /// <summary>
        /// Single-line blinds and the sidebar weights depend on orientation, so they are set before
        /// the base rectangle is applied and the layout uses them.
        /// </summary>
        public override Rectangle ViewRect
        {
            get
            {
                return base.ViewRect;
            }
            set
            {
                bool narrow = XPlatform.DeviceOrientation == XOrientation.Landscape;
                _currentBlindsView.SingleLine = narrow;
                _prevBlindsView.SingleLine = narrow;
                _nextBlindsView.SingleLine = narrow;

                OnBlindsModelSidebarsChanged();

                base.ViewRect = value;
            }
        }

        private int SetRow(XTableLayoutView table, int row, XView view, float rowWeight)
        {
            table.SetCellView(row, 0, view);
            table.SetRowHeight(row, rowWeight);
            return row;
        }
        
        /// <summary>
        /// Tapping the timer starts or pauses the clock when tapping to start or pause is enabled.
        /// Otherwise it toggles full screen.
        /// </summary>
        private void _txtTimer_Click(object sender, EventArgs e)
        {
            if (_blindsModel.TapTimeToStartPause)
            {
                _blindsModel.UserStartPause();
                return;
            }

            _blindsModel.ToggleFullScreen();
        }
        
        /// <summary>
        /// When the user taps the message field, the blinds start/pause if tapping to
        /// start/pause is enabled. Otherwise, full screen is toggled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _txtMessage_Click(object sender, EventArgs e)
        {
            if (_blindsModel.TapTimeToStartPause)
            {
                _blindsModel.UserStartPause();
                return;
            }

            _blindsModel.ToggleFullScreen();
        }

        /// <summary>
        /// With tap-to-change disabled, tapping the previous blinds or their label toggles full
        /// screen instead.
        /// </summary>
        private void _prevBlindsView_Click(object sender, EventArgs e)
        {
            if (_blindsModel.TapPrevNextToChangeLevel)
            {
                // This must be decided before the level changes, because LevelOrBreakMillis refers
                // to the current level. It is true when the clock is paused and either has not
                // started this level (time remaining equals the full length) or has run past zero.
                // In that case the new level is reinitialised to its full time. A paused clock
                // part way through a level keeps its remaining time.
                bool resetTimer = !_blindsModel.Running && (_blindsModel.TimeRemainingMillis() == _blindsModel.LevelOrBreakMillis() || _blindsModel.TimeRemainingMillis() < 0);

                _blindsModel.prevLevelOrBreak(false);

                if (resetTimer)
                {
                    _blindsModel.initLevelTime();
                }
                
            }
            else
            {
                _blindsModel.ToggleFullScreen();
            }
        }

        /// <summary>
        /// Tapping on the "next blind level" advances the blind level only
        /// if tapping to change the level is enabled. Else, toggle full screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _nextBlindsView_Click(object sender, EventArgs e)
        {

            if (_blindsModel.TapPrevNextToChangeLevel)
            {

                // Evaluated before moving on, for the same reason as the previous-level handler:
                // the comparison uses the length of the level being left. Only an untouched or
                // overrun paused clock is reset for the new level.
                bool resetTimer = !_blindsModel.Running && (_blindsModel.TimeRemainingMillis() == _blindsModel.LevelOrBreakMillis() || _blindsModel.TimeRemainingMillis() < 0);

                _blindsModel.nextLevelOrBreak(false);

                if (resetTimer)
                {
                    _blindsModel.initLevelTime();
                }
            }
            else
            {
                _blindsModel.ToggleFullScreen();
            }
        }

        private void XBlindsDisplayView_Click(object sender, EventArgs e)
        {
            // Taps not handled by a child toggle full screen. The null check covers a tap before a
            // model is set.
            _blindsModel?.ToggleFullScreen();
        }

        private XTextView2 NewTitleTextView()
        {
            var textView = new XTextView2("", false)
            {
                AutoSize = true,
                PaddingPctHorizontal = 20
            };

            return textView;
        }

        private XTextView2 NewTimerTextView()
        {
            var textView = new XTextView2("", false)
            {
                AutoSize = true,
                BoldFont = true,
                PaddingPctHorizontal = 20,
                PaddingPctVertical = 10,
                OmitTopSpace = true,
                OmitDescentSpace = true
            };

            return textView;
        }

        private XTextView2 NewMessageTextView()
        {
            var textView = new XTextView2("", false)
            {
                AutoSize = true,
                PaddingPctHorizontal = 20
            };

            return textView;
        }

        private XTextView2 NewPrevNextTextView(string text)
        {
            var textView = new XTextView2(text, false)
            {
                AutoSize = true,
                PaddingPctHorizontal = 20,
                TextAlign = XContentAlignment.BottomCenter
            };

            return textView;
        }

        /// <summary>
        /// Unsubscribes from the old models before replacing them, so a replaced model cannot keep
        /// updating this view. The title and timer are always refreshed, and are blanked when the
        /// value is null.
        /// </summary>
        private XBlindsDisplayViewModel ViewModel
        {
            set
            {
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= _viewModel_PropertyChanged;
                    _blindsModel.PropertyChanged -= _blindsModel_PropertyChanged;
                    _blindsModel.BlindSchedule.PropertyChanged -= BlindSchedule_PropertyChanged;
                    _blindsModel.BlindAddedRemovedEvent -= _blindsModel_BlindsChanged;
                    _blindsModel.BlindUpdatedEvent -= _blindsModel_BlindsChanged;
                    _sidebarModel.PropertyChanged -= _sidebarModel_PropertyChanged;
                }

                _viewModel = value;

                _blindsModel = _viewModel?.BlindsModel;
                _sidebarModel = _blindsModel?.SidebarModel;
                
                // The handlers are attached only when the value is non-null. _blindsModel, its
                // BlindSchedule and _sidebarModel are then assumed non-null.
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += _viewModel_PropertyChanged;
                    _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
                    _blindsModel.BlindSchedule.PropertyChanged += BlindSchedule_PropertyChanged;
                    _blindsModel.BlindAddedRemovedEvent += _blindsModel_BlindsChanged;
                    _blindsModel.BlindUpdatedEvent += _blindsModel_BlindsChanged;
                    _sidebarModel.PropertyChanged += _sidebarModel_PropertyChanged;

                    OnBlindsModelAllChanged();
                }

                OnViewModelAllChanged();
            }
        }

        private void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An assert guards against events arriving while no blinds model is set.
            if (!XLog.AssertNotNull(_blindsModel, "BlindsModel"))
            {
                return;
            }
            
            switch (e.PropertyName)
            {
                case "ShowMainTitle":
                {
                    OnBlindsModelShowMainTitleChanged();
                    break;
                }
                case "ShowCurrentLevelNumber":
                {
                    OnBlindsModelShowCurrentLevelNumberChanged();
                    break;
                }
                case "ShowPrevNextBlinds":
                {
                    OnBlindsModelShowPrevNextBlindsChanged();
                    break;
                }
                case "ShowUpcomingBreaks":
                {
                    OnBlindsModelShowUpcomingBreaksChanged();
                    break;
                }
                case "LeftSidebarWidth":
                case "RightSidebarWidth":
                {
                    OnBlindsModelSidebarsChanged();
                    break;
                }
                case "ShadowsOnText":
                {
                    OnBlindsModelShadowsOnTextChanged();
                    break;
                }
                case "OutlineText":
                case "OutlineColor":
                {
                    OnBlindsModelOutlinedTextChanged();
                    break;
                }
                // This property name carries a leading '#' and must match exactly as the model
                // raises it.
                case "#BlindSchedule":
                {
                    OnBlindsModelBlindScheduleChanged();
                    break;
                }
                case "MainMessageText":
                {
                    OnBlindsModelMessageTextChanged();
                    break;
                }
                case "CurrentLevel":
                {
                    OnBlindsModelCurrentLevelChanged();
                    break;
                }
                case "IsOnBreak":
                {
                    OnBlindsModelIsOnBreakChanged();
                    break;
                }
                case "UseLevelLengthsFromSchedule":
                case "LevelMinutes":
                {
                    UpdateBlindsViews();
                    break;
                }
                case "BackgroundImageSource":
                case "BackgroundImageName":
                {
                    OnBlindsModelBackgroundImageChanged();
                    break;
                }
            }
        }

        private void _sidebarModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnBlindsModelSidebarsChanged();
        }

        private void BlindSchedule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!XLog.AssertNotNull(_blindsModel, "BlindsModel"))
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "FormatChipValuesAsCurrency":
                case "FormatChipValuesAs100ths":
                {
                    OnFormatBlindChipValuesChanged();
                    break;
                }
            }
        }

        /// <summary>
        /// Called only with a non-null model, since it reads _sidebarModel and _blindsModel
        /// directly. Sidebars are restored from app settings before the handlers below run, so the
        /// column weights use the restored visibility. Layout stays suspended so the dozen updates
        /// cause one relayout.
        /// </summary>
        private void OnBlindsModelAllChanged()
        {
            SuspendLayout(null);

            _sidebarModel.RestoreSidebars(XPlatform.AppSettings(true));
            
            _sidebarManager.UpdateNow();

            OnBlindsModelShowMainTitleChanged();
            OnBlindsModelShowCurrentLevelNumberChanged();
            OnBlindsModelShowPrevNextBlindsChanged();
            OnBlindsModelShowUpcomingBreaksChanged();
            OnBlindsModelSidebarsChanged();
            OnBlindsModelShadowsOnTextChanged();
            OnBlindsModelMessageTextChanged();
            OnBlindsModelBlindScheduleChanged();
            OnBlindsModelCurrentLevelChanged();
            OnBlindsModelIsOnBreakChanged();
            OnBlindsModelBackgroundImageChanged();
            OnFormatBlindChipValuesChanged();

            ResumeLayout(null);
        }

        private void OnBlindsModelShowMainTitleChanged()
        {
            // Weight 5 matches the title row weight set in the constructor. Weight 0 hides the row
            // without removing the view.
            _layoutBlindsDisplay.SetRowHeight(0, _blindsModel.ShowMainTitle ? 5 : 0);
        }

        private void OnBlindsModelShowCurrentLevelNumberChanged()
        {
            UpdateMessageText();
        }

        private void OnBlindsModelShowPrevNextBlindsChanged()
        {
            // Row 4 is the previous/next row, and 18 matches its constructor weight.
            _layoutBlindsDisplay.SetRowHeight(4, _blindsModel.ShowPrevNextBlinds ? 18 : 0);
        }

        private void OnBlindsModelShowUpcomingBreaksChanged()
        {
            UpdateBlindsViews();
        }

        private void OnBlindsModelSidebarsChanged()
        {
            bool leftSidebar = _leftSidebarView.Visible;
            bool rightSidebar = _rightSidebarView.Visible;

            float GetSidebarWeight(bool showSidebar, Models.Sidebar.SidebarWidthType sidebarWidthType)
            {
                if (!showSidebar)
                {
                    return 0;
                }
                else if (XPlatform.DeviceOrientation == XOrientation.Landscape)
                {
                    int sidebarSelection = (int)sidebarWidthType;

                    // The width enum value is used as an index into the weight table. An
                    // out-of-range value logs an assert and collapses that sidebar to 0 rather
                    // than throwing.
                    if (!XLog.Assert(sidebarSelection >= 0 && sidebarSelection < SidebarDisplayWeightsHorizontal.Length, "Invalid SidebarWidth"))
                    {
                        return 0;
                    }

                    return SidebarDisplayWeightsHorizontal[sidebarSelection];
                }
                else 
                {
                    int sidebarSelection = (int)sidebarWidthType;

                    if (!XLog.Assert(sidebarSelection >= 0 && sidebarSelection < SidebarDisplayWeightsVertical.Length, "Invalid SidebarWidth"))
                    {
                        return 0;
                    }

                    return SidebarDisplayWeightsVertical[sidebarSelection];
                }
            }

            float leftSidebarWeight = GetSidebarWeight(leftSidebar, _blindsModel.LeftSidebarWidth);
            float rightSidebarWeight = GetSidebarWeight(rightSidebar, _blindsModel.RightSidebarWidth);

            // Each sidebar weight w becomes w / (w + 3), so it stays below 1 and grows more slowly
            // as w grows. For example, with both sidebars at 0.75 in landscape, each gets 0.75 /
            // 3.75 = 0.2 and the main display gets 1 - 0.2 - 0.2 = 0.6. At 2.25 in portrait a
            // sidebar gets 2.25 / 5.25, about 0.43. A hidden sidebar gets 0.
            float finalLeftSidebarWeight = leftSidebarWeight / (leftSidebarWeight + 3);
            float finalRightSidebarWeight = rightSidebarWeight / (rightSidebarWeight + 3);
            // The main display takes whatever the sidebars leave, so the three column weights
            // always add up to 1.
            float finalMainDisplayWeight = 1.0f - finalLeftSidebarWeight - finalRightSidebarWeight;

            // Column widths are applied on the UI thread because this handler can be reached from
            // model and sidebar events as well as from layout.
            RunOnUIThread(() =>
            {
                SuspendLayout(null);

                SetColumnWidth(0, finalLeftSidebarWeight);
                SetColumnWidth(1, finalMainDisplayWeight);
                SetColumnWidth(2, finalRightSidebarWeight);

                ResumeLayout(null);
            });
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

        private void OnBlindsModelCurrentLevelChanged()
        {
            SuspendLayout(null);

            UpdateMessageText();
            UpdateBlindsViews();

            ResumeLayout(null);
        }

        private void OnBlindsModelIsOnBreakChanged()
        {
            UpdateBlindsViews();
        }

        XDelayedTask _delayedUpdateBackgroundImage;

        /// <summary>
        /// Both the image source and the image name route here. The work runs through a single
        /// reused delayed task with a 50 ms delay instead of loading the image inline.
        /// </summary>
        private void OnBlindsModelBackgroundImageChanged()
        {
            if (_delayedUpdateBackgroundImage == null)
            {
                _delayedUpdateBackgroundImage = new XDelayedTask(UpdateBackgroundImage, 50);
            }
            
            _delayedUpdateBackgroundImage.Start();
        }

        /// <summary>
        /// Loads the new image, swaps it in on the UI thread and only then disposes the old one, so
        /// the view never holds a disposed image. A source other than Image leaves backgroundImage
        /// null, which removes the background.
        /// </summary>
        private void UpdateBackgroundImage()
        {
            XBackgroundImage backgroundImage = null;
            if (_blindsModel.BackgroundImageSource == XBackgroundImageSource.Image)
            {
                RunOnUIThreadAndWait(() =>
                {
                    backgroundImage = XResources.LoadBackgroundImage(_blindsModel.BackgroundImageName);
                });
            }

            XBackgroundImage prevBackgroundImage = null;
            RunOnUIThreadAndWait(() =>
            {
                prevBackgroundImage = BackgroundImage;

                BackgroundImage = backgroundImage;
                BackgroundImageStretch = XContentStretch.Fill;
                // Must be set before OnThemeColorsChanged and UpdateStyles, which read it to make
                // the title transparent and to bold the smaller labels over an image.
                _showingBackgroundImage = (backgroundImage != null);

                OnThemeColorsChanged();

                if (Parent == null)
                {
                    NativeView.Invalidate();
                }
            });

            // A failure while disposing the old image is only logged, so the new image stays in
            // place.
            if (prevBackgroundImage != null)
            {
                try
                {
                    prevBackgroundImage.Dispose();
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            }

            UpdateStyles();
        }

        /// <summary>
        /// Re-renders the chip amounts with the current currency or hundredths formatting, without
        /// changing which blinds are shown.
        /// </summary>
        private void OnFormatBlindChipValuesChanged()
        {
            _currentBlindsView.Update();
            _prevBlindsView.Update();
            _nextBlindsView.Update();
        }

        /// <summary>
        /// Adding, removing or editing a blind can change the current, previous and next blinds and
        /// the sidebar contents, so both are refreshed.
        /// </summary>
        private void _blindsModel_BlindsChanged(object sender, XBlindEventArgs e)
        {
            UpdateBlindsViews();
            OnBlindsModelSidebarsChanged();
        }

        private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!XLog.AssertNotNull(_viewModel, "ViewModel"))
            {
                return;
            }

            if (e.PropertyName == "TitleText")
            {
                OnViewModelTitleTextChanged();
            }
            else if (e.PropertyName == "TimerText")
            {
                OnViewModelTimerTextChanged();
            }
        }

        private void OnViewModelAllChanged()
        {
            SuspendLayout(null);

            OnViewModelTitleTextChanged();
            OnViewModelTimerTextChanged();

            ResumeLayout(null);
        }

        private void OnViewModelTitleTextChanged()
        {
            _txtTitle.Text = _viewModel == null ? "" : _viewModel.TitleText;
        }

        private void OnViewModelTimerTextChanged()
        {
            _txtTimer.Text = _viewModel == null ? "" : _viewModel.TimerText;
        }
        
        private void UpdateMessageText()
        {
            if (_blindsModel == null)
            {
                _txtMessage.Text = "";
                return;
            }

            string message = "";
            if (_blindsModel.ShowCurrentLevelNumber)
            {
                message = "Level " + _blindsModel.CurrentLevel.ToString();
            }

            // The message background is coloured only when there is a main message. A level number
            // alone stays transparent. For example, level 3 with a message gives "Level 3 - "
            // followed by the message.
            if (_blindsModel.MainMessageText.Length > 0)
            {
                if (message.Length > 0)
                {
                    message += " - ";
                }
                
                message += _blindsModel.MainMessageText;

                _txtMessage.BackColor = Theme.MessageBackColor;
            }
            else
            {
                _txtMessage.BackColor = Color.Transparent;
            }

            _txtMessage.Text = message;
        }

        private void UpdateBlindsViews()
        {
            // With no model or an empty schedule the blinds views keep whatever they last showed.
            if (_blindsModel == null || _blindsModel.BlindSchedule.BlindsCount == 0)
            {
                return;
            }

            SuspendLayout(null);

            try
            {
                var curentBlind = _blindsModel.getCurrentBlind();

                XBlind prevBlind = _blindsModel.getPreviousBlind();
                XBlind nextBlind = _blindsModel.getNextBlind();

                // While on a break, the current view shows the break and the level just played
                // moves into the "previous" slot in place of getPreviousBlind.
                if (_blindsModel.IsOnBreak)
                {
                    _currentBlindsView.Update(curentBlind, _blindsModel.IsOnBreak);

                    prevBlind = curentBlind;
                }
                else
                {
                    string currentBreakMessage;
                    if (_blindsModel.ShowUpcomingBreaks && curentBlind != null && curentBlind.HasBreak)
                    {                        
                        // Minutes are truncated to an int, so a break of under one minute, such as
                        // 0.5, falls through to the message without a number.
                        int breakMinutes = (int)_blindsModel.BreakMinutes;
                        if (curentBlind.BreakLengthIsIndefinite)
                        {
                            currentBreakMessage = "Indefinite Break at end of this level";
                        }
                        else if (breakMinutes >= 1)
                        {
                            currentBreakMessage = breakMinutes.ToString() + " Minute Break at end of this level";
                        }
                        else
                        {
                            currentBreakMessage = "Break at end of this level";
                        }
                    }
                    else
                    {
                        currentBreakMessage = "";
                    }

                    _currentBlindsView.Update(curentBlind, currentBreakMessage);
                }

                _prevBlindsView.Update(prevBlind);
                _nextBlindsView.Update(nextBlind, _blindsModel.ShowUpcomingBreaks && nextBlind != null && nextBlind.HasBreak ? "Break" : "");

                // Labels are blanked when there is no previous or next blind, for example at the
                // first or last level, so no caption sits over an empty view.
                _txtPrevBlindsLabel.Text = prevBlind == null ? "" : "Previous";
                _txtNextBlindsLabel.Text = nextBlind == null ? "" : "Next";
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                // ResumeLayout is in finally so that an exception from the model, which is only
                // logged, cannot leave layout suspended.
                ResumeLayout(null);
            }
        }
        
        private void UpdateStyles()
        {
            UpdateStyles(_txtTimer);
            UpdateStyles(_currentBlindsView);
            UpdateStyles(_prevBlindsView);
            UpdateStyles(_nextBlindsView);

            // Over a background image the smaller text is drawn bold, presumably to keep it
            // readable. The timer and current blinds are bold regardless of the image.
            _txtMessage.BoldFont = _showingBackgroundImage;
            _txtPrevBlindsLabel.BoldFont = _showingBackgroundImage;
            _txtNextBlindsLabel.BoldFont = _showingBackgroundImage;
            _prevBlindsView.BoldFont = _showingBackgroundImage;
            _nextBlindsView.BoldFont = _showingBackgroundImage;
        }

        private void UpdateStyles(XTextView2 txt)
        {
            txt.TextShadows = _blindsModel.ShadowsOnText;
            txt.OutlineText = _blindsModel.OutlineText;
            txt.OutlineColor = _blindsModel.OutlineColor;
        }

        private void UpdateStyles(XBlindsView blindsView)
        {
            blindsView.TextShadows = _blindsModel.ShadowsOnText;
            blindsView.OutlineText = _blindsModel.OutlineText;
            blindsView.OutlineColor = _blindsModel.OutlineColor;
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            // Swipe direction follows orientation: right and left enter and leave full screen in
            // landscape, and down and up do so otherwise. Any drag is marked handled while swiping
            // is enabled, even one that changes nothing.
            if (_blindsModel != null && (e.EventType == XViewUIEventType.Drag) && _blindsModel.SwipeForFullScreen)
            {
                XDirection4Way dir = e.DragDirection4Way;

                if (XPlatform.DeviceOrientation == XOrientation.Landscape)
                {
                    if (_blindsModel.FullScreen && (dir == XDirection4Way.Left))
                    {
                        _blindsModel.FullScreen = false;
                    }
                    else if (!_blindsModel.FullScreen && (dir == XDirection4Way.Right))
                    {
                        _blindsModel.FullScreen = true;
                    }
                }
                else if (_blindsModel.FullScreen && (dir == XDirection4Way.Up))
                {
                    _blindsModel.FullScreen = false;
                }
                else if (!_blindsModel.FullScreen && (dir == XDirection4Way.Down))
                {
                    _blindsModel.FullScreen = true;
                }

                e.Handled = true;
            }

            base.OnUIEvent(e);
        }
    }
}
