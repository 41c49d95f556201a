/*
 * Builds and drives the main blinds display. A three-column outer table places a sidebar on each
 * side of a five-row inner table holding the title, the timer, the message, the current blinds,
 * and a grid with the previous and next blinds. The ViewModel setter subscribes to the view model,
 * blinds model, blind schedule and sidebar model. Their change handlers route into
 * UpdateMessageText, UpdateBlindsViews, UpdateStyles or row-height changes. Taps on the timer, the
 * message or the previous/next blinds either act on the blinds model or toggle full screen,
 * depending on the model's tap flags.
 */
using System;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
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
        private XTextView2 _txtTitle;
        private XTextView2 _txtTimer;
        private XTextView2 _txtMessage;
        private XBlindsView _currentBlindsView;
        private XTableLayoutView _layoutPrevNextBlinds;
        private XTextView2 _txtPrevBlindsLabel;
        private XBlindsView _prevBlindsView;
        private XTextView2 _txtNextBlindsLabel;
        private XBlindsView _nextBlindsView;
        private XTableLayoutView _layoutBlindsDisplay;
        private XBlindsDisplayViewModel _viewModel;
        /// <summary>
        /// When true, UpdateStyles bolds the message, the previous/next labels and the
        /// previous/next blinds views.
        /// </summary>
        private bool _showingBackgroundImage;
        /// <summary>
        /// Set once in the constructor to a horizontal padding of 5 and no vertical padding.
        /// </summary>
        private readonly XThickness LeftRightPadding;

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

            // The top padding is half the default font size, truncated to an int; for example, a
            // 15-point font gives 7.
            _layoutPrevNextBlinds = new XTableLayoutView("#" + nameof(_layoutPrevNextBlinds))
            {
                Padding = new XThickness(5, (int)(DefaultFontSize / 2.0f), 5, 0)
            };

            // The labels are created with their text, but UpdateBlindsViews later blanks a label
            // when there is no blind on that side.
            _txtPrevBlindsLabel = NewPrevNextTextView("Previous");

            _prevBlindsView = new XBlindsView("#" + nameof(_prevBlindsView));

            _txtNextBlindsLabel = NewPrevNextTextView("Next");

            _nextBlindsView = new XBlindsView("#" + nameof(_nextBlindsView));

            // Two rows with weights 1:3 give the labels a quarter of the height and the blinds
            // views three quarters. The three columns are weighted 5:1:5.
            _layoutPrevNextBlinds.RowCount = 2;
            _layoutPrevNextBlinds.ColumnCount = 3;

            _layoutPrevNextBlinds.SetRowHeight(0, 1);
            _layoutPrevNextBlinds.SetRowHeight(1, 3);

            _layoutPrevNextBlinds.SetColumnWidth(0, 5);
            _layoutPrevNextBlinds.SetColumnWidth(1, 1);
            _layoutPrevNextBlinds.SetColumnWidth(2, 5);

            // Cells are filled only in columns 0 and 2, so the narrow middle column stays empty
            // and acts as a gap between previous and next.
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

            _layoutBlindsDisplay.SetColumnWidth(0, -2);

            // Row weights are 5, 25, 6, 25 and 18, out of 79. The title weight 5 and the prev/next
            // weight 18 are repeated in OnBlindsModelShowMainTitleChanged and
            // OnBlindsModelShowPrevNextBlindsChanged, so change them together. Each post-increment
            // passes the current row index and then advances it.
            int row = 0;
            SetRow(_layoutBlindsDisplay, row++, _txtTitle            , 5.0f);
            SetRow(_layoutBlindsDisplay , row++ , _txtTimer          , 25.0f);
            SetRow(_layoutBlindsDisplay , row++ , _txtMessage        , 6.0f);
            SetRow(_layoutBlindsDisplay , row++ , _currentBlindsView , 25.0f);
            SetRow(_layoutBlindsDisplay , row++ , _layoutPrevNextBlinds, 18.0f);


            // Both sidebar columns start at zero weight, so the blinds display first takes the
            // full width.
            RowCount = 1;
            ColumnCount = 3;

            SetColumnWidth(0, 0.0f);
            SetColumnWidth(1, 1.0f);
            SetColumnWidth(2, 0.0f);

            SetCellView(0, 0, _leftSidebarView);
            SetCellView(0, 1, _layoutBlindsDisplay);
            SetCellView(0, 2, _rightSidebarView);


            // The view model must be assigned before UpdateStyles, because UpdateStyles reads
            // settings from _blindsModel, which the setter fills in.
            ViewModel = viewModel;
            UpdateStyles();

            _txtTimer.Click += _txtTimer_Click;
            _txtMessage.Click += _txtMessage_Click;

            // Each label shares its blinds view's handler, so tapping either the word or the
            // blinds behaves the same.
            _txtPrevBlindsLabel.Click += _prevBlindsView_Click;
            _prevBlindsView.Click += _prevBlindsView_Click;
            _txtNextBlindsLabel.Click += _nextBlindsView_Click;
            _nextBlindsView.Click += _nextBlindsView_Click;
            Click += XBlindsDisplayView_Click;

            // The handler is subscribed and then called once, so the current theme colours apply
            // immediately.
            Theme.ColorsChanged += OnThemeColorsChanged;
            OnThemeColorsChanged();

            // Visibility changes on either sidebar go through one handler. It is called once here
            // to apply the initial state.
            Bind(_leftSidebarView, nameof(Visible), OnBlindsModelSidebarsChanged);
            Bind(_rightSidebarView, nameof(Visible), OnBlindsModelSidebarsChanged);
            OnBlindsModelSidebarsChanged();
        }

        /// <summary>
        /// Places a view in column 0 of the given row and sets that row's weight. It returns the
        /// same row index it was given.
        /// </summary>
        private int SetRow(XTableLayoutView table, int row, XView view, float rowWeight)
        {
            table.SetCellView(row, 0, view);
            table.SetRowHeight(row, rowWeight);
            return row;
        }
        
        /// <summary>
        /// If tap-to-start/pause is enabled, the tap starts or pauses the blinds and full screen is
        /// left unchanged. Otherwise the tap toggles full screen.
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
        /// Mirrors _nextBlindsView_Click but moves back one level or break.
        /// </summary>
        private void _prevBlindsView_Click(object sender, EventArgs e)
        {
            if (_blindsModel.TapPrevNextToChangeLevel)
            {
                // Computed before the level changes, because afterwards LevelOrBreakMillis would
                // refer to the new level. The timer is reset only when stopped and either
                // untouched or overrun: a paused 20-minute level with 20:00 or a negative time
                // left qualifies, but one with 12:00 left does not.
                bool resetTimer = !_blindsModel.Running && (_blindsModel.TimeRemainingMillis() == _blindsModel.LevelOrBreakMillis() || _blindsModel.TimeRemainingMillis() < 0);

                _blindsModel.prevLevelOrBreak(false);

                if (resetTimer)
                {
                    // Called after the move, so the level time is initialised for the level just
                    // selected.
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

                // Same rule as the previous-level handler: the reset is decided from the old
                // level, before nextLevelOrBreak runs.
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

        /// <summary>
        /// The title and message views use identical settings: auto-sized, empty text, and 20/0
        /// percentage padding.
        /// </summary>
        private XTextView2 NewTitleTextView()
        {
            var textView = new XTextView2("", false)
            {
                AutoSize = true,
                PaddingPct = new XThickness(20, 0)
            };

            return textView;
        }

        /// <summary>
        /// Only the timer text view is bold, and it trims top and descent space.
        /// </summary>
        private XTextView2 NewTimerTextView()
        {
            var textView = new XTextView2("", false)
            {
                AutoSize = true,
                BoldFont = true,
                PaddingPct = new XThickness(20, 10),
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
                PaddingPct = new XThickness(20, 0)
            };

            return textView;
        }

        /// <summary>
        /// Aligns the text to bottom centre so the label sits just above its blinds view in the row
        /// below.
        /// </summary>
        private XTextView2 NewPrevNextTextView(string text)
        {
            var textView = new XTextView2(text, false)
            {
                AutoSize = true,
                PaddingPct = new XThickness(20, 0),
                TextAlign = XContentAlignment.BottomCenter
            };

            return textView;
        }

        /// <summary>
        /// Unsubscribing must happen before the fields are reassigned, because it relies on
        /// _blindsModel and _sidebarModel still referring to the old model. A null value clears
        /// both derived fields, skips OnBlindsModelAllChanged, and still runs
        /// OnViewModelAllChanged, which then sets empty title and timer text.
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

                // Both derived models come from the new view model, so the three fields always
                // describe the same model chain.
                _blindsModel = _viewModel?.BlindsModel;
                _sidebarModel = _blindsModel?.SidebarModel;
                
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

        /// <summary>
        /// Only the two chip-value format flags are handled; any other schedule property change is
        /// ignored.
        /// </summary>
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
                    // Chip formatting affects the current, previous and next blinds, so all three
                    // views are redrawn.
                    OnFormatBlindChipValuesChanged();
                    break;
                }
            }
        }

        private void OnBlindsModelShowMainTitleChanged()
        {
            // Weight 0 collapses the title row; 5 restores the constructor's weight.
            _layoutBlindsDisplay.SetRowHeight(0, _blindsModel.ShowMainTitle ? 5 : 0);
        }

        private void OnBlindsModelShowCurrentLevelNumberChanged()
        {
            UpdateMessageText();
        }

        private void OnBlindsModelShowPrevNextBlindsChanged()
        {
            // Row 4 holds the previous/next grid; 18 matches its constructor weight.
            _layoutBlindsDisplay.SetRowHeight(4, _blindsModel.ShowPrevNextBlinds ? 18 : 0);
        }

        private void OnBlindsModelShowUpcomingBreaksChanged()
        {
            UpdateBlindsViews();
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
            // Suspending layout lets the message and blinds updates share a single layout pass.
            SuspendLayout(null);

            UpdateMessageText();
            UpdateBlindsViews();

            ResumeLayout(null);
        }

        private void OnBlindsModelIsOnBreakChanged()
        {
            UpdateBlindsViews();
        }

        private void OnFormatBlindChipValuesChanged()
        {
            // Update without arguments redraws each view's existing blind, picking up the new
            // chip-value format.
            _currentBlindsView.Update();
            _prevBlindsView.Update();
            _nextBlindsView.Update();
        }

        /// <summary>
        /// Only TitleText and TimerText are acted on; other view model properties are ignored here.
        /// </summary>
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

        /// <summary>
        /// Reapplies both texts in one layout pass; the setter calls it whether or not the new view
        /// model is null.
        /// </summary>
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
        
        /// <summary>
        /// Builds the text from the level number and the main message. For example, level 3 with
        /// the message "Final table" gives "Level 3 - Final table". With the level number hidden
        /// and no message, the text is empty.
        /// </summary>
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

            if (_blindsModel.MainMessageText.Length > 0)
            {
                if (message.Length > 0)
                {
                    message += " - ";
                }
                
                message += _blindsModel.MainMessageText;

                // The themed background is shown only while a main message exists; otherwise the
                // background is transparent.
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
            // Returns before SuspendLayout, so no matching ResumeLayout is needed when there is no
            // model or the schedule has no blinds.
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

                // During a break the current view shows the break, and the previous slot shows the
                // current blind instead of the result of getPreviousBlind.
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
                        // BreakMinutes is truncated to an int. For example, 15 gives "15 Minute
                        // Break at end of this level", while 0.5 becomes 0 and falls through to
                        // the generic "Break at end of this level".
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
                // The next view is tagged "Break" only when upcoming breaks are shown and the next
                // blind has a break.
                _nextBlindsView.Update(nextBlind, _blindsModel.ShowUpcomingBreaks && nextBlind != null && nextBlind.HasBreak ? "Break" : "");

                // A label is blank when there is no blind on that side, such as "Previous" at the
                // first level.
                _txtPrevBlindsLabel.Text = prevBlind == null ? "" : "Previous";
                _txtNextBlindsLabel.Text = nextBlind == null ? "" : "Next";
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so a failing model call leaves the views
                // as they were.
                XLog.Error(ex);
            }
            finally
            {
                // Runs even after an exception, keeping SuspendLayout and ResumeLayout balanced.
                ResumeLayout(null);
            }
        }
        
        /// <summary>
        /// Shadows and outline are applied to the timer and the three blinds views, but not to the
        /// title, message or label views. The current blinds view is not included in the bold
        /// toggling, so it keeps the bold font set in the constructor.
        /// </summary>
        private void UpdateStyles()
        {
            UpdateStyles(_txtTimer);
            UpdateStyles(_currentBlindsView);
            UpdateStyles(_prevBlindsView);
            UpdateStyles(_nextBlindsView);

            _txtMessage.BoldFont = _showingBackgroundImage;
            _txtPrevBlindsLabel.BoldFont = _showingBackgroundImage;
            _txtNextBlindsLabel.BoldFont = _showingBackgroundImage;
            _prevBlindsView.BoldFont = _showingBackgroundImage;
            _nextBlindsView.BoldFont = _showingBackgroundImage;
        }

        /// <summary>
        /// Copies the blinds model's shadow, outline and outline colour settings onto one text
        /// view.
        /// </summary>
        private void UpdateStyles(XTextView2 txt)
        {
            txt.TextShadows = _blindsModel.ShadowsOnText;
            txt.OutlineText = _blindsModel.OutlineText;
            txt.OutlineColor = _blindsModel.OutlineColor;
        }

        /// <summary>
        /// Same copy as the XTextView2 overload, but for a blinds view.
        /// </summary>
        private void UpdateStyles(XBlindsView blindsView)
        {
            blindsView.TextShadows = _blindsModel.ShadowsOnText;
            blindsView.OutlineText = _blindsModel.OutlineText;
            blindsView.OutlineColor = _blindsModel.OutlineColor;
        }

    }
}
