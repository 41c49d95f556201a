/*
 * Builds the main blinds screen: a sidebar column beside a five-row stack of title, timer,
 * message, current blinds and a previous/next grid. The ViewModel setter binds the view to an
 * XBlindsDisplayViewModel and its blinds model. Their change events are routed by property name to
 * small handlers, which hide rows by zeroing their weights, rewrite texts, or rebuild the three
 * blinds views through UpdateBlindsViews. Taps on the timer, message, previous/next areas and
 * background, plus drags, become timer, level and full-screen changes on the blinds model. Theme
 * colour changes repaint every part.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplayViews;
using BrameVan.BlindsAreUp.Views.ControlViews.Parts;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views
{
	public partial class XBlindsDisplayView : XTableLayoutView
	{
	    public XBlindsDisplayView(XBlindsDisplayViewModel viewModel, XControlsViewModel controlsViewModel) : base("#BlindsDisplayView")
		{
		    LeftRightPadding = new XThickness(5, 0);
		    // The handlers are kept in fields so the ViewModel setter can unsubscribe the exact
		    // delegate instances it subscribed.
		    _viewModel_PropertyChanged_EventHandler = (sender, e) => _viewModel_PropertyChanged(sender, e);
		    _blindsModel_PropertyChanged_EventHandler = (sender, e) => _blindsModel_PropertyChanged(sender, e);
		    _blindsModel_BlindsChanged_EventHandler = (sender, e) => _blindsModel_BlindsChanged(sender, e);
            // Layout stays suspended while the whole tree is built and bound, and is resumed once
            // at the end of the constructor.
            SuspendLayout();
		    FillParent = true;
		    EnableDragEvents = true;

			_sidebarView = new XSideBarView(controlsViewModel);
		    _sidebarView.Margins = new XThickness(0, 0, 1, 0);
		    _sidebarView.FillParent = true;

			_txtTitle = NewTextView("[Title]");
		    _txtTimer = NewTextView("[Timer]", true, true);
			_txtMessage = NewTextView("[Message]");
		    var title = _txtTitle;
		    _txtTimer.Padding = _txtMessage.Padding = title.Padding = LeftRightPadding;

			_currentBlindsView = new XBlindsView("#_currentBlindsView");
		    _currentBlindsView.Padding = LeftRightPadding;

			_layoutPrevNextBlinds = new XTableLayoutView("#_layoutPrevNextBlinds");
		    // Top padding is half the default font size, so a size of 20 gives 10; this separates
		    // the previous/next grid from the current blinds above it.
		    _layoutPrevNextBlinds.Padding = new XThickness(5, (int) (DefaultFontSize/2f), 5, 0);

		    _txtPrevBlindsLabel = NewTextView("Previous", true, true);
			_prevBlindsView = new XBlindsView("#_prevBlindsView");

		    _txtNextBlindsLabel = NewTextView("Next", true, true);
			_nextBlindsView = new XBlindsView("#_nextBlindsView");

			// Two rows by three columns: labels sit in row 0 and blinds in row 1, with previous in
			// column 0 and next in column 2. The narrower column 1 stays empty between them, and
			// the rows are weighted 1 to 3.
			_layoutPrevNextBlinds.RowCount = 2;
			_layoutPrevNextBlinds.ColumnCount = 3;
			_layoutPrevNextBlinds.DefaultCellAlignment = XTableCellAlignment.TopLeft;
			_layoutPrevNextBlinds.SetRowWeight(0, 1);
			_layoutPrevNextBlinds.SetRowWeight(1, 3);
			_layoutPrevNextBlinds.SetColumnWidth(0, 5);
			_layoutPrevNextBlinds.SetColumnWidth(1, 1);
			_layoutPrevNextBlinds.SetColumnWidth(2, 5);
			_layoutPrevNextBlinds.SetCellView(0, 0, _txtPrevBlindsLabel);
			_layoutPrevNextBlinds.SetCellView(1, 0, _prevBlindsView);
			_layoutPrevNextBlinds.SetCellView(0, 2, _txtNextBlindsLabel);
			_layoutPrevNextBlinds.SetCellView(1, 2, _nextBlindsView);

			_layoutBlindsDisplay = new XTableLayoutView("#_layoutBlindsDisplay");
		    _layoutBlindsDisplay.FillParent = true;
		    _layoutBlindsDisplay.RowCount = 5;
			_layoutBlindsDisplay.ColumnCount = 1;
			_layoutBlindsDisplay.DefaultCellAlignment = XTableCellAlignment.TopLeft;
			_layoutBlindsDisplay.SetColumnWidth(0, -2);
			// The row weights here (5, 25, 6, 25, 18) are the same values the show/hide handlers
			// restore, so a change must be made in both places. Rows 0 and 4 are hidden by setting
			// their weight to 0.
			int row = 0;
			SetRow(_layoutBlindsDisplay, row++, _txtTitle, 5);
			SetRow(_layoutBlindsDisplay, row++, _txtTimer, 25);
			SetRow(_layoutBlindsDisplay, row++, _txtMessage, 6);
			SetRow(_layoutBlindsDisplay, row++, _currentBlindsView, 25);
			SetRow(_layoutBlindsDisplay, row++, _layoutPrevNextBlinds, 18);

			// The outer table is one row of two columns, sidebar then display. The sidebar column
			// starts at width 0 and is sized later by OnBlindsModelSidebarChanged.
			RowCount = 1;
			ColumnCount = 2;
			DefaultCellAlignment = XTableCellAlignment.TopLeft;
			SetColumnWidth(0, 0);
			SetColumnWidth(1, 3);
			SetCellView(0, 0, _sidebarView);
			SetCellView(0, 1, _layoutBlindsDisplay);

			// ViewModel must be set before UpdateStyles, because UpdateStyles reads _blindsModel,
			// which is null until a view model is bound.
			ViewModel = viewModel;
			UpdateStyles();

			_txtTimer.Click += _txtTimer_Click;
			_txtMessage.Click += _txtMessage_Click;
			_txtPrevBlindsLabel.Click += _prevBlindsView_Click;
			_prevBlindsView.Click += _prevBlindsView_Click;
			_txtNextBlindsLabel.Click += _nextBlindsView_Click;
			_nextBlindsView.Click += _nextBlindsView_Click;
			Click += XBlindsDisplayView_Click;

			Theme.ColorsChanged += OnThemeColorsChanged;
			// Applied once now because ColorsChanged fires only on later theme changes.
			OnThemeColorsChanged();
            ResumeLayout();
		}

		void OnThemeColorsChanged() {
			BackColor = Theme.MainBorderColor;
			_txtTitle.BackColor = Theme.TitleBackColor;
			_txtTitle.ForeColor = Theme.TitleTextColor;
			_sidebarView.BackColor = Theme.BlindsDisplayBackColor;
			_layoutBlindsDisplay.BackColor = Theme.BlindsDisplayBackColor;
			_txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;
			// The message background depends on both the theme and whether a message is present,
			// so it is recomputed here rather than set directly.
			UpdateMessageText();
			_txtTimer.ForeColor = Theme.BlindsDisplayTextColor;
			_currentBlindsView.OnThemeColorsChanged();
			_prevBlindsView.OnThemeColorsChanged();
			_nextBlindsView.OnThemeColorsChanged();
			_txtPrevBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
			_txtNextBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
		}

		public override Rectangle ViewRect {
			get { return base.ViewRect; }
			set {
				// On each resize, the current orientation chooses single-line blinds in portrait
				// and resizes the sidebar column. This happens before the base applies the new
				// rectangle, so the layout uses the updated settings.
				bool isPortrait = XPlatform.DeviceOrientation == XOrientation.Portrait;
				_currentBlindsView.SingleLine = isPortrait;
				_prevBlindsView.SingleLine = isPortrait;
				_nextBlindsView.SingleLine = isPortrait;
				OnBlindsModelSidebarChanged();
				base.ViewRect = value;
			}
		}

		/// <summary>
		/// Places a view in column 0 of the given row and gives that row its weight.
		/// </summary>
		int SetRow(XTableLayoutView table, int row, XView view, float rowWeight) {
			table.SetCellView(row, 0, view);
			table.SetRowWeight(row, rowWeight);
			return row;
		}

		/// <summary>
		/// With TapTimeToStartPause on, tapping the timer starts or pauses it; otherwise the tap
		/// toggles full screen.
		/// </summary>
		void _txtTimer_Click(object sender, EventArgs e) {
			if (_blindsModel.TapTimeToStartPause) {
				_blindsModel.ToggleTimer();
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		/// <summary>
		/// Behaves exactly like a tap on the timer.
		/// </summary>
		void _txtMessage_Click(object sender, EventArgs e) {
			if (_blindsModel.TapTimeToStartPause) {
				_blindsModel.ToggleTimer();
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		void _prevBlindsView_Click(object sender, EventArgs e) {
			if (_blindsModel.TapPrevNextToChangeLevel) {
				// This is evaluated before moving, since moving changes the level state. The level
				// time is reset only when the timer is stopped and the level is either untouched
				// (its full length remaining) or overrun (negative time remaining).
				bool changeLevel = !_blindsModel.Running &&
					(_blindsModel.timeRemaining() == _blindsModel.levelOrBreakMilliseconds() || _blindsModel.timeRemaining() < 0);
				_blindsModel.prevLevelOrBreak(false);
				if (changeLevel) {
					_blindsModel.initLevelTime();
				}
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		/// <summary>
		/// Mirrors the previous-blinds handler, moving forward with the same rule for resetting the
		/// level time.
		/// </summary>
		void _nextBlindsView_Click(object sender, EventArgs e) {
			if (_blindsModel.TapPrevNextToChangeLevel) {
				bool changeLevel = !_blindsModel.Running &&
					(_blindsModel.timeRemaining() == _blindsModel.levelOrBreakMilliseconds() || _blindsModel.timeRemaining() < 0);
				_blindsModel.nextLevelOrBreak(false);
				if (changeLevel) {
					_blindsModel.initLevelTime();
				}
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		/// <summary>
		/// A tap on the view itself toggles full screen, provided a blinds model is bound.
		/// </summary>
		void XBlindsDisplayView_Click(object sender, EventArgs e) {
			if (_blindsModel != null) {
				_blindsModel.ToggleFullScreen();
			}
		}

		XAutoSizeTextView NewTextView(string text) {
			XAutoSizeTextView textView = new XAutoSizeTextView(text);
			// The name is the text without its surrounding square brackets, so "[Timer]" becomes
			// "Timer".
			textView.Name = text.Trim('[', ']');
			return textView;
		} // NewTextView()

		XAutoSizeTextView NewTextView(string text, bool omitAscender, bool omitDescender) {
			XAutoSizeTextView textView = NewTextView(text);
			textView.Name = text.Trim('[', ']');
			return textView;
		} // NewTextView()

		XBlindsDisplayViewModel ViewModel {
			set {
				// Detaches from the old view model and its blinds model first, so a replaced model
				// no longer drives this view.
				if (_viewModel != null) {
					_viewModel.PropertyChanged -= _viewModel_PropertyChanged_EventHandler;
					_blindsModel.PropertyChanged -= _blindsModel_PropertyChanged_EventHandler;
					_blindsModel.BlindAddedRemovedEvent -= _blindsModel_BlindsChanged_EventHandler;
					_blindsModel.BlindUpdatedEvent -= _blindsModel_BlindsChanged_EventHandler;
					_blindsModel = null;
				}
				_viewModel = value;
				if (_viewModel != null) {
					_viewModel.PropertyChanged += _viewModel_PropertyChanged_EventHandler;
					// The blinds model is always taken from the view model, so the two are
					// replaced together.
					_blindsModel = _viewModel.BlindsModel;
					_blindsModel.PropertyChanged += _blindsModel_PropertyChanged_EventHandler;
					_blindsModel.BlindAddedRemovedEvent += _blindsModel_BlindsChanged_EventHandler;
					_blindsModel.BlindUpdatedEvent += _blindsModel_BlindsChanged_EventHandler;
					// Pushes every current blinds-model setting into the view once, because the
					// events only report later changes.
					OnBlindsModelAllChanged();
				}
				// Runs even when the value is null, which clears the title and timer text.
				OnViewModelAllChanged();
			}
		} // ViewModel

		void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Returns early when no blinds model is bound.
			if (!XLog.AssertNotNull(_blindsModel, "BlindsModel")) {
				return;
			}
			// Dispatches by property name, and names not listed here are ignored. The schedule
			// change arrives under the literal name "#BlindSchedule" rather than a property name.
			if (e.PropertyName == nameof(XBlindsModel.ShowMainTitle)) {
				OnBlindsModelShowMainTitleChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.ShowCurrentLevelNumber)) {
				OnBlindsModelShowCurrentLevelNumberChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.ShowPrevNextBlinds)) {
				OnBlindsModelShowPrevNextBlindsChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.ShowUpcomingBreaks)) {
				OnBlindsModelShowUpcomingBreaksChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.ShowHandRankings) || 
				       e.PropertyName == nameof(XBlindsModel.ShowPrizes) ||
					    e.PropertyName == nameof(XBlindsModel.ShowPrizePool) ||
					    e.PropertyName == nameof(XBlindsModel.ShowChipColorValues) ||
						e.PropertyName == nameof(XBlindsModel.ShowCallTheClockButton)) {
				// Toggling any sidebar content recomputes the sidebar column width, which stays 0
				// while ShowLeftSidebar is off.
				OnBlindsModelSidebarChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.ShadowsOnText)) {
				OnBlindsModelShadowsOnTextChanged();
			} else if (e.PropertyName == "#BlindSchedule") {
				OnBlindsModelBlindScheduleChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.MainMessageText)) {
				OnBlindsModelMessageTextChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.CurrentLevel)) {
				OnBlindsModelCurrentLevelChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.IsOnBreak)) {
				OnBlindsModelIsOnBreakChanged();
			} else if (e.PropertyName == nameof(XBlindsModel.UseLevelLengthsFromSchedule)) {
				UpdateBlindsViews();
			} else if (e.PropertyName == nameof(XBlindsModel.LevelMinutes)) {
				UpdateBlindsViews();
			}
		} // _blindsModel_PropertyChanged()

		void OnBlindsModelAllChanged() {
			// Runs every blinds-model handler inside one suspend/resume pair so all the changes
			// are laid out together.
			SuspendLayout();
			OnBlindsModelShowMainTitleChanged();
			OnBlindsModelShowCurrentLevelNumberChanged();
			OnBlindsModelShowPrevNextBlindsChanged();
			OnBlindsModelShowUpcomingBreaksChanged();
			OnBlindsModelSidebarChanged();
			OnBlindsModelShadowsOnTextChanged();
			OnBlindsModelMessageTextChanged();
			OnBlindsModelBlindScheduleChanged();
			OnBlindsModelCurrentLevelChanged();
			OnBlindsModelIsOnBreakChanged();
			ResumeLayout();
		}

		void OnBlindsModelShowMainTitleChanged() {
			// Row 0 is the title: weight 0 hides it and 5 restores the constructor's weight.
			_layoutBlindsDisplay.SetRowWeight(0, _blindsModel.ShowMainTitle ? 5 : 0);
		} // OnBlindsModelShowMainTitleChanged()

		void OnBlindsModelShowCurrentLevelNumberChanged() {
			UpdateMessageText();
		} // OnBlindsModelShowCurrentLevelNumberChanged()

		void OnBlindsModelShowPrevNextBlindsChanged() {
			// Row 4 is the previous/next grid, hidden by weight 0 or restored to 18.
			_layoutBlindsDisplay.SetRowWeight(4, _blindsModel.ShowPrevNextBlinds ? 18 : 0);
		} // OnBlindsModelShowPrevNextBlindsChanged()

		void OnBlindsModelShowUpcomingBreaksChanged() {
			UpdateBlindsViews();
		} // OnBlindsModelShowUpcomingBreaksChanged()

		/// <summary>
		/// The sidebar width is relative to the display column's 3: it is 0.7 in portrait, 1.25 in
		/// landscape, and 0 when the sidebar is hidden.
		/// </summary>
		void OnBlindsModelSidebarChanged() {
			if (!_blindsModel.ShowLeftSidebar) {
				SetColumnWidth(0, 0);
				return;
			}
			if (XPlatform.DeviceOrientation == XOrientation.Portrait) {
				SetColumnWidth(0, 0.7f);
			} else {
				SetColumnWidth(0, 1.25f);
			}
		} // OnBlindsModelSidebarChanged()

		void OnBlindsModelShadowsOnTextChanged() {
			UpdateStyles();
		} // OnBlindsModelShadowsOnTextChanged()

		void OnBlindsModelBlindScheduleChanged() {
			UpdateBlindsViews();
		} // OnBlindsModelBlindScheduleChanged()

		void OnBlindsModelMessageTextChanged() {
			UpdateMessageText();
		} // OnBlindsModelMessageTextChanged()

		void OnBlindsModelCurrentLevelChanged() {
			// The message and the blinds both change with the level, so they share a single layout
			// pass.
			SuspendLayout();
				UpdateMessageText();
				UpdateBlindsViews();
			ResumeLayout();
		} // OnBlindsModelCurrentLevelChanged()

		void OnBlindsModelIsOnBreakChanged() {
			UpdateBlindsViews();
		} // OnBlindsModelIsOnBreakChanged()

		void _blindsModel_BlindsChanged(object sender, XBlindEventArgs e) {
			UpdateBlindsViews();
		}

		void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (!XLog.AssertNotNull(_viewModel, "ViewModel")) {
				return;
			}
			if (e.PropertyName == nameof(XBlindsDisplayViewModel.TitleText)) {
				OnViewModelTitleTextChanged();
			} else if (e.PropertyName == nameof(XBlindsDisplayViewModel.TimerText)) {
				OnViewModelTimerTextChanged();
			}
		}

		void OnViewModelAllChanged() {
			SuspendLayout();
			OnViewModelTitleTextChanged();
			OnViewModelTimerTextChanged();
			ResumeLayout();
		}

		void OnViewModelTitleTextChanged() {
			// Shows empty text when no view model is bound.
			_txtTitle.Text = _viewModel == null ? "" : _viewModel.TitleText;
		} // OnViewModelTitleTextChanged()

		void OnViewModelTimerTextChanged() {
			_txtTimer.Text = _viewModel == null ? "" : _viewModel.TimerText;
		} // OnViewModelTimerTextChanged()

		/// <summary>
		/// Builds the message from the level number and the main message. For example, level 3 with
		/// "Rebuys closed" gives "Level 3 - Rebuys closed"; the separator appears only when both
		/// parts exist. The highlighted background is used only when a main message is present.
		/// </summary>
		void UpdateMessageText() {
			if (_blindsModel == null) {
				_txtMessage.Text = "";
				return;
			}
			string message = "";
			if (_blindsModel.ShowCurrentLevelNumber) {
				message = "Level " + _blindsModel.CurrentLevel;
			}
			if (_blindsModel.MainMessageText.Length > 0) {
				if (message.Length > 0) {
					message += " - ";
				}
				message += _blindsModel.MainMessageText;
				_txtMessage.BackColor = Theme.MessageBackColor;
			} else {
				_txtMessage.BackColor = Theme.BlindsDisplayBackColor;
			}
			_txtMessage.Text = message;
		} // UpdateMessageText()

		void UpdateBlindsViews() {
			if (_blindsModel == null) {
				return;
			}
			SuspendLayout();
			try {
				// All three blinds are read before any view is updated. Any exception is logged,
				// and ResumeLayout in finally keeps the suspend/resume pair balanced.
				XBlind currentBlind = _blindsModel.getCurrentBlind();
				XBlind prevBlind = _blindsModel.getPreviousBlind();
				XBlind nextBlind = _blindsModel.getNextBlind();
				// During a break, the current view is drawn in break mode and the previous view is
				// given the same current blind.
				if (_blindsModel.IsOnBreak) {
					_currentBlindsView.Update(currentBlind, _blindsModel.IsOnBreak);
					prevBlind = currentBlind; // prev blinds view will show "Break"
				} else {
				    string breakLength;
					if (_blindsModel.ShowUpcomingBreaks && currentBlind != null && currentBlind.HasBreak) {
						// Fractional minutes are truncated, so 10.7 gives "10 Minute Break ...",
						// and anything under one minute falls back to the wording without a
						// length. An indefinite break overrides both.
						int breakMinutes = (int)_blindsModel.BreakMinutes;
					    if (currentBlind.BreakLengthIsIndefinite)
					    {
					        breakLength = "Indefinite Break at end of this level";
					    }
					    else if (breakMinutes >= 1) {
					        breakLength = breakMinutes + " Minute Break at end of this level";
					    }
					    else
					    {
                            breakLength = "Break at end of this level";
                        }
					} else {
						breakLength = "";
					}
					_currentBlindsView.Update(currentBlind, breakLength);
				}
				_prevBlindsView.Update(prevBlind);
				// A break after the next level is marked only when ShowUpcomingBreaks is on.
				_nextBlindsView.Update(nextBlind, _blindsModel.ShowUpcomingBreaks && nextBlind != null && nextBlind.HasBreak ? "Break" : "");
				// The labels are blanked when there is no previous or next blind.
				_txtPrevBlindsLabel.Text = prevBlind == null ? "" : "Previous";
				_txtNextBlindsLabel.Text = nextBlind == null ? "" : "Next";
			} catch (Exception ex) {
				XLog.Error(ex);
			} finally {
				ResumeLayout();
			}
		} // UpdateBlindsViews()

		void UpdateStyles() {
			// Shadows follow the model, while bold is always forced on the timer and the current
			// blinds.
			_txtTimer.TextShadows = _blindsModel.ShadowsOnText;
			_currentBlindsView.TextShadows = _blindsModel.ShadowsOnText;
			_prevBlindsView.TextShadows = _blindsModel.ShadowsOnText;
			_nextBlindsView.TextShadows = _blindsModel.ShadowsOnText;
			_txtTimer.Font.Bold = true;
			_currentBlindsView.Font.Bold = true;
		} // UpdateStyles()

		protected override void OnUIEvent(XViewUIEventArgs e) {
			// Only drags are handled here, and only when SwipeForFullScreen is on. In portrait, a
			// drag down enters full screen and a drag up leaves it; in landscape, right enters and
			// left leaves. Any such drag is marked handled even if its direction changes nothing,
			// and the base still receives it.
			if (_blindsModel != null && e.EventType == XViewUIEventType.Drag && _blindsModel.SwipeForFullScreen) {
				RalleDexApp.ShowActionBarInDebugMode = true;
				XDirection4Way direction = e.DragDirection4Way;
				if (XPlatform.DeviceOrientation == XOrientation.Portrait) {
					if (_blindsModel.FullScreen && direction == XDirection4Way.Up) {
						_blindsModel.FullScreen = false;
					} else if (!_blindsModel.FullScreen && direction == XDirection4Way.Down) {
						_blindsModel.FullScreen = true;
					}
				} else {
					if (_blindsModel.FullScreen && direction == XDirection4Way.Left) {
						_blindsModel.FullScreen = false;
					} else if (!_blindsModel.FullScreen && direction == XDirection4Way.Right) {
						_blindsModel.FullScreen = true;
					}
				}
				e.Handled = true;
			}
			base.OnUIEvent(e);
		}
	} // class XBlindsDisplayView : XTableLayoutView
} // BrameVan.BlindsAreUp.Views
