/*
 * Builds and drives the main tournament clock screen: a table with a left sidebar column and a
 * right stack of title, timer, message, current blinds and a previous/next blinds strip. The
 * constructor assembles the child views, then attaches the view model. The ViewModel setter
 * subscribes to the view model, the blinds model and its schedule. Their property-change handlers
 * route each change to a focused updater, and those updaters rewrite text, row or column weights,
 * or styles on the children. Taps, drags and theme changes come back in through event handlers
 * that either call the blinds model or refresh the same updaters.
 */
using System.Drawing;
using System;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
	public partial class XBlindsDisplayView : XTableLayoutView
	{
		/// <summary>
		/// Sidebar column weights indexed by the integer value of LeftSidebarWidth, so only values
		/// 0 to 3 are usable; the vertical set is wider at every index.
		/// </summary>
		private readonly float[] SidebarDisplayWeightsHorizontal = new float[] { 0.5f, 0.75f, 1.25f, 1.75f };
		private readonly float[] SidebarDisplayWeightsVertical = new float[] { 0.75f, 1.25f, 1.75f, 2.25f };
		private readonly XThickness LeftRightPadding = new XThickness(5, 0);

		public XBlindsDisplayView(XBlindsDisplayViewModel viewModel, XPagesViewModel controlsViewModel) : base("#BlindsDisplayView")
		{
			FillParent = true;
			EnableDragEvents = true;

			// The right border draws the divider between the sidebar and the blinds column.
			_sidebarView = new XSideBarView(viewModel.BlindsModel, controlsViewModel) {
				BorderColor = Theme.MainBorderColor,
				Borders = new XThickness(0, 0, 1, 0),
				FillParent = true
			};

			_txtTitle = NewTitleTextView();
			_txtTimer = NewTimerTextView();
			_txtMessage = NewMessageTextView();

			_currentBlindsView = new XBlindsView("#_currentBlindsView") {
				BoldFont = true
			};

			// Top padding is half the default font size, truncated to int, so a 15 font gives 7.
			_layoutPrevNextBlinds = new XTableLayoutView("#_layoutPrevNextBlinds") {
				Padding = new XThickness(5, (int)DefaultFontSize/2, 5, 0)
			};

			_txtPrevBlindsLabel = NewPrevNextTextView("Previous");
			_prevBlindsView = new XBlindsView("#_prevBlindsView");
			_txtNextBlindsLabel = NewPrevNextTextView("Next");
			_nextBlindsView = new XBlindsView("#_nextBlindsView");

			// Row 1 is weighted 3 to 1 against the label row, and the narrow middle column keeps a
			// gap between the previous and next blocks.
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

			_layoutBlindsDisplay = new XTableLayoutView("#_layoutBlindsDisplay") {
				FillParent = true
			};
			_layoutBlindsDisplay.RowCount = 5;
			_layoutBlindsDisplay.ColumnCount = 1;
			_layoutBlindsDisplay.SetColumnWidth(0, -2);
			// The row order here fixes the indexes that OnBlindsModelShowMainTitleChanged (row 0)
			// and OnBlindsModelShowPrevNextBlindsChanged (row 4) address, and their non-zero
			// weights 5 and 18 repeat these, so keep both in step.
			int iRow = 0;
			SetRow(_layoutBlindsDisplay, iRow++, _txtTitle, 5.00f);
			SetRow(_layoutBlindsDisplay, iRow++, _txtTimer, 25.00f);
			SetRow(_layoutBlindsDisplay, iRow++, _txtMessage, 6.00f);
			SetRow(_layoutBlindsDisplay, iRow++, _currentBlindsView, 25.00f);
			SetRow(_layoutBlindsDisplay, iRow++, _layoutPrevNextBlinds, 18.00f);

			RowCount = 1;
			ColumnCount = 2;
			// Starts at zero width; the real sidebar weight is applied by
			// OnBlindsModelSidebarChanged once the view model is attached.
			SetColumnWidth(0, 0);		// controls
			SetColumnWidth(1, 3);		// blinds
			SetCellView(0, 0, _sidebarView);
			SetCellView(0, 1, _layoutBlindsDisplay);

			// Attached only after every child exists, because the setter's updaters write to those
			// children; UpdateStyles below also needs _blindsModel set by this call.
			ViewModel = viewModel;

			UpdateStyles();

			_txtTimer.Click += _txtTimer_Click;
			_txtMessage.Click += _txtMessage_Click;
			_txtPrevBlindsLabel.Click += _prevBlindsView_Click;
			_prevBlindsView.Click += _prevBlindsView_Click;
			_txtNextBlindsLabel.Click += _nextBlindsView_Click;
			_nextBlindsView.Click += _nextBlindsView_Click;
			Click += XBlindsDisplayView_Click;

			// Called once right away so the current theme colors apply before the first change
			// event.
			Theme.ColorsChanged += OnThemeColorsChanged;
			OnThemeColorsChanged();
		}

		/// <summary>
		/// Reapplies theme colors to every child. The title loses its own background while a
		/// background image shows, so the image stays visible behind it. The message text is
		/// rebuilt because its background color also comes from the theme.
		/// </summary>
		private void OnThemeColorsChanged()
		{
			BackColor = Theme.BlindsDisplayBackColor;
			_txtTitle.BackColor = _showingBackgroundImage ? Color.Transparent : Theme.TitleBackColor;
			_txtTitle.ForeColor = Theme.TitleTextColor;
			_txtMessage.ForeColor = Theme.BlindsDisplayLabelColor;

			UpdateMessageText();

			_txtTimer.ForeColor = Theme.BlindsDisplayTextColor;
			_currentBlindsView.OnThemeColorsChanged();
			_prevBlindsView.OnThemeColorsChanged();
			_nextBlindsView.OnThemeColorsChanged();

			_txtPrevBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
			_txtNextBlindsLabel.ForeColor = Theme.BlindsDisplayLabelColor;
			
			UpdateStyles();
		}

		// override existing ViewRect property getter and setter here
		public override Rectangle ViewRect
		{
			get {
				return base.ViewRect;
			}
			set {
				// Orientation is read from the platform on every resize rather than from the new
				// rectangle: horizontal puts each blinds view on one line and switches the sidebar
				// to the horizontal weight table, both done before the base applies the rectangle.
				bool bHorizontal = XPlatform.DeviceOrientation == XOrientation.HorizontalLeft;
				_currentBlindsView.SingleLine = bHorizontal;
				_prevBlindsView.SingleLine = bHorizontal;
				_nextBlindsView.SingleLine = bHorizontal;
				OnBlindsModelSidebarChanged();
				base.ViewRect = value;
			}
		}

		/// <summary>
		/// Places a view in column 0 of the given row and sets that row's weight; the row index is
		/// returned unchanged.
		/// </summary>
		private int SetRow(XTableLayoutView table, int row, XView view, float rowWeight)
		{
			table.SetCellView(row, 0, view);
			table.SetRowHeight(row, rowWeight);
			return row;
		}

		/// <summary>
		/// The model's setting decides whether tapping the timer starts or pauses the clock or
		/// toggles full screen; the message line below behaves the same way.
		/// </summary>
		private void _txtTimer_Click(object sender, EventArgs e)
		{
			if (_blindsModel.TapTimeToStartPause) {
				_blindsModel.UserStartPause();
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		private void _txtMessage_Click(object sender, EventArgs e)
		{
			if (_blindsModel.TapTimeToStartPause) {
				_blindsModel.UserStartPause();
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		/// <summary>
		/// The timer is reset for the new level only when it is stopped and still untouched
		/// (remaining equals the full length) or overrun (below zero). Both checks are made before
		/// the level changes. Example: paused with 900000 of a 900000 level left, a tap moves back
		/// and calls initLevelTime; paused with 300000 left, the level changes and initLevelTime is
		/// not called.
		/// </summary>
		private void _prevBlindsView_Click(object sender, EventArgs e)
		{
			if (_blindsModel.TapPrevNextToChangeLevel) {
				bool bInitTimer = !_blindsModel.Running 
						&& (_blindsModel.timeRemaining() == _blindsModel.levelOrBreakMilliseconds() 
							|| _blindsModel.timeRemaining() < 0);
				_blindsModel.prevLevelOrBreak(/*userAction:*/ false);
				if (bInitTimer) {
					_blindsModel.initLevelTime();
				}
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}

		/// <summary>
		/// Same rule as the previous-level tap, moving forward instead.
		/// </summary>
		private void _nextBlindsView_Click(object sender, EventArgs e)
		{
			if (_blindsModel.TapPrevNextToChangeLevel) {
				bool bInitTimer = !_blindsModel.Running 
						&& (_blindsModel.timeRemaining() == _blindsModel.levelOrBreakMilliseconds() 
							|| _blindsModel.timeRemaining() < 0);
				_blindsModel.nextLevelOrBreak(/*userAction:*/ false);
				if (bInitTimer) {
					_blindsModel.initLevelTime();
				}
			} else {
				_blindsModel.ToggleFullScreen();
			}
		}


		/// <summary>
		/// Taps on the view itself toggle full screen, and only when a blinds model is attached.
		/// </summary>
		private void XBlindsDisplayView_Click(object sender, EventArgs e)
		{
			if (_blindsModel != null) {
				_blindsModel.ToggleFullScreen();
			}
		}

		private XTextView2 NewTitleTextView()
		{
			return new XTextView2("", false) {
				AutoSize = true,
				PaddingPctHorizontal = 20,
			};
		}

		private XTextView2 NewTimerTextView()
		{
			return new XTextView2("", false) {
				AutoSize = true,
				BoldFont = true,
				PaddingPctHorizontal = 20,
				PaddingPctVertical = 10,
				OmitTopSpace = true,
				OmitDescentSpace = true,
			};
		}

		private XTextView2 NewMessageTextView()
		{
			return new XTextView2("", false) {
				AutoSize = true,
				PaddingPctHorizontal = 20,
			};
		}

		private XTextView2 NewPrevNextTextView(string text)
		{
			return new XTextView2(text, false) {
				AutoSize = true,
				PaddingPctHorizontal = 20,
				TextAlign = XContentAlignment.BottomCenter
			};
		}

		/// <summary>
		/// Detaches every handler from the old models before swapping, so a replaced model can no
		/// longer push updates into this view. A null value leaves both model fields null and
		/// clears the title and timer text. A non-null value runs a full refresh from the new
		/// blinds model.
		/// </summary>
		private XBlindsDisplayViewModel ViewModel
		{
			set {
				if (_viewModel != null) {
					_viewModel.PropertyChanged -= _viewModel_PropertyChanged;
					_blindsModel.PropertyChanged -= _blindsModel_PropertyChanged;
					_blindsModel.BlindSchedule.PropertyChanged -= BlindSchedule_PropertyChanged;
					_blindsModel.BlindAddedRemovedEvent -= _blindsModel_BlindsChanged;
					_blindsModel.BlindUpdatedEvent -= _blindsModel_BlindsChanged;
					_blindsModel = null;
				}
				_viewModel = value;
				_blindsModel = _viewModel?.BlindsModel;
				if (_viewModel != null) {
					_viewModel.PropertyChanged += _viewModel_PropertyChanged;
					_blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
					_blindsModel.BlindSchedule.PropertyChanged += BlindSchedule_PropertyChanged;
					_blindsModel.BlindAddedRemovedEvent += _blindsModel_BlindsChanged;
					_blindsModel.BlindUpdatedEvent += _blindsModel_BlindsChanged;
					OnBlindsModelAllChanged();
				}
				OnViewModelAllChanged();
			}
		}

		private void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The handler does nothing without a blinds model. The case labels must match the
			// model's property-name strings exactly; names not listed are ignored.
			if (!XLog.AssertNotNull(_blindsModel, "BlindsModel")) {
				return;
			}

			string propertyName = e.PropertyName;
			switch (propertyName) {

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

			case "ShowHandRankings":
			case "ShowPrizes":
			case "ShowPrizePool":
			case "LeftSidebarWidth":
			case "ShowGameStatus":
			case "ShowTimeToNextBreak":
			case "ShowChipColorValues":
			case "ShowCallTheClockButton":
				OnBlindsModelSidebarChanged();
				break;

			case "ShadowsOnText":
				OnBlindsModelShadowsOnTextChanged();
				break;

			case "OutlineText":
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
			case "LevelMinutes":
				UpdateBlindsViews();
				break;
					
			case "BackgroundImageName":
			case "BackgroundImageSource":
				OnBlindsModelBackgroundImageChanged();
				break;

			}
		}

		private void BlindSchedule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!XLog.AssertNotNull(_blindsModel, "BlindsModel")) {
				return;
			}

			string propertyName = e.PropertyName;
			switch (propertyName) {

			case "FormatChipValuesAsCurrency":
			case "FormatChipValuesAs100ths":
				OnFormatBlindChipValuesChanged();
				break;
			}
		}

		/// <summary>
		/// Runs every blinds-model updater once inside a single suspended layout, so attaching a
		/// model produces one relayout instead of one per setting.
		/// </summary>
		private void OnBlindsModelAllChanged()
		{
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
			OnBlindsModelBackgroundImageChanged();
			OnFormatBlindChipValuesChanged();

			ResumeLayout();
		}

		private void OnBlindsModelShowMainTitleChanged()
		{
			// A weight of 0 collapses the title row; 5 restores the constructor's weight.
			_layoutBlindsDisplay.SetRowHeight(0, _blindsModel.ShowMainTitle ? 5 : 0);
		}

		private void OnBlindsModelShowCurrentLevelNumberChanged()
		{
			UpdateMessageText();
		}

		private void OnBlindsModelShowPrevNextBlindsChanged()
		{
			_layoutBlindsDisplay.SetRowHeight(4, _blindsModel.ShowPrevNextBlinds ? 18 : 0);
		}

		private void OnBlindsModelShowUpcomingBreaksChanged()
		{
			UpdateBlindsViews();
		}

		/// <summary>
		/// With the sidebar shown, the width setting picks a weight by index: setting 2 gives 1.25
		/// in horizontal orientation and 1.75 otherwise. An index outside 0 to 3 is logged and the
		/// column keeps its previous weight.
		/// </summary>
		private void OnBlindsModelSidebarChanged()
		{
			if (!_blindsModel.ShowLeftSidebar) {
				SetColumnWidth(0, 0.00f);
			} else  {
				int nWidth;
				if (XPlatform.DeviceOrientation == XOrientation.HorizontalLeft) {
					nWidth = (int)_blindsModel.LeftSidebarWidth;
					if (!XLog.Assert(nWidth >= 0 && nWidth < SidebarDisplayWeightsHorizontal.Length, "LeftSidebarWidth")) {
						return;
					}
					SetColumnWidth(0, SidebarDisplayWeightsHorizontal[nWidth]);
				} else {
					nWidth = (int)_blindsModel.LeftSidebarWidth;
					if (!XLog.Assert(nWidth >= 0 && nWidth < SidebarDisplayWeightsVertical.Length, "LeftSidebarWidth")) {
						return;
					}
					SetColumnWidth(0, SidebarDisplayWeightsVertical[nWidth]);
				}
			}
		}

		private void OnBlindsModelShadowsOnTextChanged()
		{
			// Need to refresh all text displays
			UpdateStyles();
		}

		private void OnBlindsModelOutlinedTextChanged()
		{
			// Need to refresh all text displays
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
			SuspendLayout();

			// update message text with current level 
			UpdateMessageText();

			// This will change the prev/current/next blinds
			UpdateBlindsViews();

			ResumeLayout();
		}

		private void OnBlindsModelIsOnBreakChanged()
		{
			// If we go on/off break the style of the current/next blinds text will be updated to reflect that
			UpdateBlindsViews();
		}

		/// <summary>
		/// The delayed task is created on first use and reused. Each change restarts it, and
		/// UpdateBackgroundImage runs after a delay of 50.
		/// </summary>
		private void OnBlindsModelBackgroundImageChanged()
		{
			if (_delayedUpdateBackgroundImage == null) {
				_delayedUpdateBackgroundImage = new XDelayedTask(UpdateBackgroundImage, 50, false);
			}
			_delayedUpdateBackgroundImage.Start();
		}

		/// <summary>
		/// The image is loaded only for the Image source, and any other source clears it. The swap,
		/// the flag and the theme refresh run on the UI thread. The old image is disposed only
		/// after it is no longer assigned, and a failure while disposing it is logged rather than
		/// thrown.
		/// </summary>
		private void UpdateBackgroundImage()
		{
			Image backgroundImage = null;
			if (_blindsModel.BackgroundImageSource == XBackgroundImageSource.Image) {
				backgroundImage = XResources.LoadBackgroundImage(_blindsModel.BackgroundImageName);
			}
			Image prevBackgroundImage = null;
			// We must make background image changes on the UI thread
			XObject.RunOnUIThreadAndWait(() => {
				prevBackgroundImage = BackgroundImage;
				BackgroundImage = backgroundImage;
				BackgroundImageStretch = XContentStretch.Stretch;
				// This flag drives the transparent title in OnThemeColorsChanged and the bold
				// fonts in UpdateStyles.
				_showingBackgroundImage = backgroundImage != null;
				OnThemeColorsChanged();
			});
			// Dispose of background image after we unset it 
			if (prevBackgroundImage != null) {
				try {
					prevBackgroundImage.Dispose();
				} catch (Exception ex) {
					XLog.Error(ex);
				}
			}
			// refresh
			XObject.RunOnUIThreadAndWait(() => UpdateStyles());
		}

		/// <summary>
		/// Calls Update on each blinds view so chip values are formatted again after a currency or
		/// hundredths setting changes.
		/// </summary>
		private void OnFormatBlindChipValuesChanged()
		{
			_currentBlindsView.Update();
			_prevBlindsView.Update();
			_nextBlindsView.Update();
		}

		/// <summary>
		/// Adding, removing or editing a blind changes the previous, current and next entries, and
		/// it also reapplies the sidebar weight.
		/// </summary>
		private void _blindsModel_BlindsChanged(object sender, XBlindEventArgs e)
		{
			UpdateBlindsViews();
			OnBlindsModelSidebarChanged();
		}

		private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!XLog.AssertNotNull(_viewModel, "ViewModel")) {
				return;
			}

			if (e.PropertyName == "TitleText") {
				OnViewModelTitleTextChanged();
			} else if (e.PropertyName == "TimerText") {
				OnViewModelTimerTextChanged();
			}
		}

		private void OnViewModelAllChanged()
		{
			SuspendLayout();
			OnViewModelTitleTextChanged();
			OnViewModelTimerTextChanged();
			ResumeLayout();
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
		/// Joins the optional level number and the message with " - ". Example: level 3 with
		/// message "Final table" gives "Level 3 - Final table" on the message background color.
		/// With an empty message it gives "Level 3" on a transparent background.
		/// </summary>
		private void UpdateMessageText()
		{
			if (_blindsModel == null) {
				_txtMessage.Text = "";
				return;
			}

			// Level #: "nnn"
			string text = "";
			if (_blindsModel.ShowCurrentLevelNumber) {
				text = "Level " + _blindsModel.CurrentLevel;
			}
			if (_blindsModel.MainMessageText.Length > 0) {
				if (text.Length > 0) {
					text += " - ";
				}
				text += _blindsModel.MainMessageText;
				_txtMessage.BackColor = Theme.MessageBackColor;
			} else {
				_txtMessage.BackColor = Color.Transparent;
			}
			_txtMessage.Text = text;
		}

		private void UpdateBlindsViews()
		{
			// Nothing is redrawn without a model or with an empty schedule, so the views keep
			// their last contents.
			if (_blindsModel == null || _blindsModel.BlindSchedule.BlindsCount == 0) {
				return;
			}

			SuspendLayout();
			
			try {
				XBlind currentBlind = _blindsModel.getCurrentBlind();
				XBlind prevBlind = _blindsModel.getPreviousBlind();
				XBlind nextBlind = _blindsModel.getNextBlind();
				
				// On a break the current slot shows the break itself, and the previous slot
				// repeats it so the break length stays visible.
				if (_blindsModel.IsOnBreak) {
					_currentBlindsView.Update(currentBlind, _blindsModel.IsOnBreak);
					prevBlind = currentBlind;		// display current break length in prev slot
				} else {
					string upcomingBreaksText;
					if (_blindsModel.ShowUpcomingBreaks 
							&& currentBlind != null 
							&& currentBlind.HasBreak) {
						// Example: 15 gives "15 Minute Break at end of this level". A value that
						// is 0 after the int cast falls to the generic text, and an indefinite
						// break overrides both.
						int breakMinutes = (int)_blindsModel.BreakMinutes;
						if (currentBlind.BreakLengthIsIndefinite) {
							upcomingBreaksText = "Indefinite Break at end of this level";
						} else if (breakMinutes >= 1) {
							upcomingBreaksText = breakMinutes + " Minute Break at end of this level";
						} else {
							upcomingBreaksText = "Break at end of this level";
						}
					} else {
						upcomingBreaksText = "";
					}
					_currentBlindsView.Update(currentBlind, upcomingBreaksText);
				}

				_prevBlindsView.Update(prevBlind);

				_nextBlindsView.Update(nextBlind, _blindsModel.ShowUpcomingBreaks && nextBlind != null && nextBlind.HasBreak ? "Break" : "");

				// Labels go blank when there is no previous or next blind, so no heading sits over
				// an empty slot.
				_txtPrevBlindsLabel.Text = (prevBlind == null ? "" : "Previous");
				_txtNextBlindsLabel.Text = (nextBlind == null ? "" : "Next");
				
			} catch (Exception e) {
				XLog.Error(e);
			} finally {
				ResumeLayout();
			}
		}

		/// <summary>
		/// Only the timer and the three blinds views get shadow and outline settings. The message,
		/// both labels and the previous and next views turn bold only over a background image; the
		/// current view stays bold from the constructor.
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
			// A drag is handled only when swiping for full screen is enabled. In horizontal
			// orientation a swipe east enters full screen and west leaves it; otherwise south
			// enters and north leaves. A qualifying drag is marked handled even when its direction
			// changes nothing. The base handler runs in every case.
			if (_blindsModel != null && e.EventType == XViewUIEventType.Drag && _blindsModel.SwipeForFullScreen) {
				RalleDexApp.ShowActionBarInDebugMode = true;
				XDirection4Way dir = e.DragDirection4Way;
				if (XPlatform.DeviceOrientation == XOrientation.HorizontalLeft) {
					if (_blindsModel.FullScreen && dir == XDirection4Way.W) {
						_blindsModel.FullScreen = false;
					} else if (!_blindsModel.FullScreen && dir == XDirection4Way.E) {
						_blindsModel.FullScreen = true;
					}
				} else {
					if (_blindsModel.FullScreen && dir == XDirection4Way.N) {
						_blindsModel.FullScreen = false;
					} else if (!_blindsModel.FullScreen && dir == XDirection4Way.S) {
						_blindsModel.FullScreen = true;
					}
				}
				e.Handled = true;
			}
			base.OnUIEvent(e);
		}
	}
}
