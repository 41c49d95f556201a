/*
 * Shows the seated players as a scrolling block of text, laid out in columns with optional table
 * headings and drawn into a graphics path that a PathAnimator displays. Changes to the seat
 * collection, to certain seat properties or to any view-model property schedule a delayed layout.
 * A measuring layout pass sorts the seats and uses CalcLayoutParams to size the view to the lines
 * it needs, up to the lines that fit. A full layout pass calls BuildContent, which draws into a
 * spare path, swaps it with the shown path under a lock, and starts or stops scrolling. Font
 * metrics are computed lazily whenever _seatFont is null.
 */
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.ViewModels.BlindsDisplay;
using XLib.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using XLib.Drawing;
using System.Drawing;
using XLib;
using NoStringEvaluating;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay
{
	public class SeatingDisplayView : XContentView
	{
		readonly SeatingDisplayViewModel _seatingDisplayViewModel;
		readonly XView _parentBlindsDisplayView;
		PathAnimator _pathAnimator;
		/// <summary>
		/// Both tasks run their callback on the UI thread after a 100 delay; BuildContent
		/// reschedules itself through _delayedBuildContent when it cannot build right now.
		/// </summary>
		XLib.XDelayedTask _delayedBuildContent,_delayedRequiresLayout; 
		/// <summary>
		/// Guards the check-and-set of _isBuildingContent and the buffer swap, so two builds never
		/// fill _contentBuild at once.
		/// </summary>
		readonly object _lockBuildContent;
		volatile bool _isBuildingContent;

		/// <summary>
		/// Metrics derived from the size of "M" in the seat font; a null _seatFont marks all of
		/// them as stale.
		/// </summary>
		XFont _seatFont;
		XFont _seatFontBold;
		int _mWidth;
		int _mHalfWidth;
		int _lineHeight;
		int _outlineSize;
		/// <summary>
		/// Double buffer: _content is the path handed to the animator, and _contentBuild is filled
		/// during a rebuild and then swapped in.
		/// </summary>
		XGraphicsPath _content;
		XGraphicsPath _contentBuild;

		public SeatingDisplayView(SeatingDisplayViewModel seatingDisplayViewModel, XView parentBlindsDisplayView)
		{
			_seatingDisplayViewModel = seatingDisplayViewModel;
			_parentBlindsDisplayView = parentBlindsDisplayView;
			_lockBuildContent = new object();
			_content = XPlatform.NewGraphicsPath();
			_contentBuild = XPlatform.NewGraphicsPath();
			_delayedBuildContent = new XLib.XDelayedTask(BuildContent, 100, runOnUIThread: true);
			_delayedRequiresLayout = new XLib.XDelayedTask(RequiresLayout, 100, runOnUIThread: true);
			_pathAnimator = new PathAnimator();
			// The animator is the only child, so the view shows whatever path it was last given.
			Content = _pathAnimator;

			// Subscribes the seats already present; seats added later are subscribed in
			// DisplaySeats_CollectionChanged.
			foreach (SeatStatus seatStatus in DisplaySeatsOwnSafeCopy()) seatStatus.PropertyChanged += SeatStatus_PropertyChanged;
			_seatingDisplayViewModel.DisplaySeats.CollectionChanged += DisplaySeats_CollectionChanged;
			_seatingDisplayViewModel.PropertyChanged += OnPropertyChangedRequiresLayout;
			Bind(_seatingDisplayViewModel, nameof(SeatingDisplayViewModel.SeatDisplayAnimationInterval), OnSeatDisplayAnimationIntervalChanged);
			Bind(_seatingDisplayViewModel, nameof(SeatingDisplayViewModel.SeatDisplayScrollSpeed), OnSeatDisplayScrollSpeedChanged);
			Bind(_seatingDisplayViewModel, nameof(SeatingDisplayViewModel.SeatDisplayTextSize), OnSeatDisplayTextSizeChanged);
			Bind(_seatingDisplayViewModel, nameof(SeatingDisplayViewModel.SeatDisplayOutlineText), OnSeatDisplayOutlineTextChanged);
			// Only the interval is applied here; scroll speed and outline depend on metrics and
			// are applied by RecalcSeatFontParams.
			OnSeatDisplayAnimationIntervalChanged();
		}

		List<SeatStatus> DisplaySeatsOwnSafeCopy() => _seatingDisplayViewModel.DisplaySeats.OwnSafeCopy();
		void RequiresLayoutDelayed() => _delayedRequiresLayout.Start();
		void DisplaySeats_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			// Moves the seat handler along with collection membership: removed seats are
			// unsubscribed and added seats are subscribed.
			if (e.OldItems is not null)
			foreach(SeatStatus seatStatus in e.OldItems) seatStatus.PropertyChanged -= SeatStatus_PropertyChanged;
			if (e.NewItems is not null)
			foreach(SeatStatus seatStatus in e.NewItems) seatStatus.PropertyChanged += SeatStatus_PropertyChanged;
			RequiresLayoutDelayed();
		}
		void SeatStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these properties change the drawn text or the sort order; other seat changes
			// are ignored.
			if (e.PropertyName=="PlayerAllNames" || e.PropertyName=="PlayerDisplayName" || e.PropertyName=="TableSeatNumber") RequiresLayoutDelayed();
		}

		protected override Size LayoutContent(Rectangle viewRect, bool onlyCalcViewSize) 
		{
			if (onlyCalcViewSize)
			{
				List<SeatStatus> displaySeats = DisplaySeatsOwnSafeCopy();
				if (displaySeats.Count == 0) return Size.Empty;
				SeatDisplayOrder seatDisplayOrder = _seatingDisplayViewModel.SeatDisplayOrder;
				// Sorting with the same comparer as BuildContent keeps the measured line count
				// equal to the lines that are drawn.
				displaySeats.Sort(SeatStatus.GetSortOrder(seatDisplayOrder)); // may not be most efficient sorting method, but needs to be consistent with BuildContent
				CalcLayoutParams(displaySeats, seatDisplayOrder, viewRect.Size, out var numVisibleLines, out var numLines, out _, out _, out _);
				// Example: 4 visible lines and 10 needed lines give a height of 4 lines; 2 needed
				// lines give a height of 2 lines.
				int numDisplayLines = Math.Min(numVisibleLines,numLines);
				return new Size(viewRect.Width, numDisplayLines * _lineHeight);
			}
			else
			{
				// A pending delayed build is dropped because the content is rebuilt synchronously
				// right here.
				_delayedBuildContent.Cancel();			
				BuildContent();
				_pathAnimator.ViewRect = viewRect;				
				return viewRect.Size;
			}
		}
		void BuildContent()
		{
			lock (_lockBuildContent)
			{
				// A build already in progress means this call is retried later rather than run
				// concurrently.
				if (_isBuildingContent)
				{
					_delayedBuildContent.Start();			 
					return;
				}
				_isBuildingContent = true;
			}
			try
			{
				List<SeatStatus> displaySeats = DisplaySeatsOwnSafeCopy();
				var seatDisplayOrder = _seatingDisplayViewModel.SeatDisplayOrder;

				Rectangle contentRect = ContentRect;
				// Clears the spare buffer, which still holds the content from two builds ago.
				_contentBuild.Reset();
				// With no seats, a hidden view or an empty area, the shown path is cleared and
				// scrolling stops.
				if (displaySeats.Count == 0 || !Visible || contentRect.Height <= 0 || contentRect.Width <= 0)
				{
					if (_pathAnimator.IsAnimating) StopAnimation();
					_content.Reset();
					Invalidate(); // XGhaphicsPath has been reset
					return;
				}
				displaySeats.Sort(SeatStatus.GetSortOrder(seatDisplayOrder));
				// When the layout cannot be worked out (zero width, or a seat without a seated
				// player), the shown content stays and the build is retried later.
				if (!CalcLayoutParams(displaySeats, seatDisplayOrder, contentRect.Size, out var numVisibleLines, out var numLines, out var numColumns, out var seatNumFieldWidth, out var numSeatWidth))
				{
					_delayedBuildContent.Start();			 					
					return;
				}

				// Falls back to the view font until the seat fonts exist.
				XFont playerNameFont = _seatFont ?? Font;
				XFont tableFont = _seatFontBold ?? playerNameFont;

				// Example: a column 200 wide, an M width of 12, a seat field of 50 and a half M of
				// 6 leave 132 for the name.
				int playerNameWidth = numSeatWidth - _mWidth - seatNumFieldWidth - _mHalfWidth;
				int displaySeatCount = displaySeats.Count;

				bool showTableNum = seatDisplayOrder == SeatDisplayOrder.TableSeat;
				int seatIndex = 0;
				int currentTableNum = 0;
				int yTopPos = 0;
				try
				{
					var tableSeatStr = Lang.GetString(LangStringId.seating_table);
					// Each pass of the outer loop fills one row, left to right, across numColumns
					// slots.
					while (seatIndex < displaySeatCount)
					{
						int xLeftPos = contentRect.X + _mHalfWidth;
						for(int col=0;col<numColumns;col++)
						{
							// After the last seat, the remaining slots of the final row stay
							// empty.
							if (seatIndex >= displaySeatCount) continue;

							SeatStatus seatStatus = displaySeats[seatIndex];
							var seatedPlayerStatus = seatStatus?.SeatedPlayerStatus;
							if (seatedPlayerStatus is null)
							{
								seatIndex++;
								continue;
							}
							TableSeat tableSeat = seatStatus.Seat;
							// In table order, a new table number inserts a full-width heading
							// line; if the row already has seats, a new row is started first. The
							// first table never forces a break because currentTableNum starts at
							// 0.
							if (showTableNum && currentTableNum != tableSeat.TableNum)
							{
								if (currentTableNum!=0 && col>0)
								{
									col=0;
									xLeftPos = contentRect.X + _mHalfWidth;
									yTopPos += _lineHeight;
								}
								currentTableNum = tableSeat.TableNum;
								Rectangle tableNumRect = new Rectangle(xLeftPos, yTopPos, contentRect.Width-xLeftPos-_mHalfWidth, _lineHeight);
								_contentBuild.AddText(_seatingDisplayViewModel.GetLongTableName(currentTableNum,tableSeatStr), tableFont, tableNumRect, XContentAlignment.MiddleCenter);
								yTopPos += _lineHeight;
							}
							Rectangle seatNumRect = new Rectangle(xLeftPos, yTopPos, seatNumFieldWidth, _lineHeight);
							_contentBuild.AddText(seatStatus.TableSeatNumber, playerNameFont, seatNumRect, XContentAlignment.MiddleRight);
							int playerNameXPos = xLeftPos + seatNumFieldWidth + _mHalfWidth;
							Rectangle playerNameRect = new Rectangle(playerNameXPos, yTopPos, playerNameWidth, _lineHeight);

							var playerName = seatStatus.FormatPlayerName(_seatingDisplayViewModel.PlayerNameFormat);
							var playerNameTextWidth = XPlatform.MeasureText(playerNameFont, playerName, multiline: false).Width;
							// A name that is too wide is drawn with a proportionally smaller font,
							// but only when the assert on positive widths passes. Example: text
							// 165 wide in a 132 field gives a factor of 0.8, so a 20-point font
							// becomes 16.
							if (playerNameTextWidth>playerNameWidth && 
								XLog.Assert(playerNameTextWidth>0 && playerNameWidth>0,$"textWidth ({playerNameTextWidth}) && playerNameWidth ({playerNameWidth}) not greater than zero"))
							{
								var resizeFactor = (float)playerNameWidth/(float)playerNameTextWidth;
								var newPlayerNameFontSize = playerNameFont.Size*resizeFactor;
								var resizedPlayerNameFont = new XFont(playerNameFont, newPlayerNameFontSize);
								_contentBuild.AddText(playerName, resizedPlayerNameFont, playerNameRect, XContentAlignment.MiddleLeft);
							}
							else
							{
								_contentBuild.AddText(playerName, playerNameFont, playerNameRect, XContentAlignment.MiddleLeft);
							}
							xLeftPos += numSeatWidth;
							seatIndex++;
						}
						yTopPos += _lineHeight;
					}
				}
				catch (Exception ex)
				{
					// Drawing errors are logged, and whatever was drawn so far is still swapped in
					// below.
					XLog.Error(ex);
				}

				// Scrolling is needed only when the content has more lines than fit.
				var needsWrap = numLines > numVisibleLines;
				
				lock (_lockBuildContent)
				{
					(_content,_contentBuild) = (_contentBuild,_content);
					_pathAnimator.Wrap = needsWrap;
					_pathAnimator.GraphicsPath = _content; // Note that GraphicsPath is not reset in PathAnimator, that's why we need double buffering here
				}

				// The animation is toggled only when the need for it changes. The rebuild that
				// StartAnimation and StopAnimation schedule finds the state matching and does not
				// toggle again.
				if (needsWrap && !_pathAnimator.IsAnimating) StartAnimation();
				else if (!needsWrap && _pathAnimator.IsAnimating) StopAnimation();
			}
			catch (Exception e){XLog.Error(e);}
			finally{_isBuildingContent = false;}
			// Reached only when a build finishes or throws; the early returns inside the try skip
			// it.
			Invalidate(); 
		}
		void RecalcSeatFontParams()
		{
			int pointsF = _seatingDisplayViewModel.SeatDisplayTextSize;
			// Text size 3 keeps the view font size, and each step changes it by 10%: with size 5
			// and a 10-point font, the seat font is 12 points.
			float fontScaleRatio = 1 + (pointsF - 3) / 10F;
			float newFontSize = Font.Size * fontScaleRatio;
			var seatFont = new XFont(Font, newFontSize);
			_seatFont = seatFont;
			_seatFontBold = new XFont(seatFont, true);

			Size mSize = XPlatform.MeasureText(seatFont, "M", multiline: false);
			_mWidth = mSize.Width;
			// Rounds up: an M width of 13 gives 7.
			_mHalfWidth = (_mWidth+1)/2;
			_lineHeight = mSize.Height;
			// Outline is 15% of the line height, at least 1: a line height of 20 gives 3.
			_outlineSize = Math.Max(1, (int)(_lineHeight*0.15f));
			// Scroll step and outline depend on the new line height, so both are reapplied to the
			// animator.
			OnSeatDisplayScrollSpeedChanged();
			OnSeatDisplayOutlineTextChanged();
		}
		/// <summary>
		/// Fills the column count, column width, seat field width, visible lines and needed lines.
		/// It returns false when no usable layout exists yet, in which case callers retry later or
		/// get zeroed sizes.
		/// </summary>
		bool CalcLayoutParams(List<SeatStatus> displaySeats, SeatDisplayOrder seatDisplayOrder, Size parentSize, out int numVisibleLines, out int numLines, out int numColumns, out int seatNumFieldWidth, out int numSeatWidth)
		{
			if (_seatFont is null) RecalcSeatFontParams();

			numVisibleLines = 0;
			numLines = 0;
			numColumns = 0;
			seatNumFieldWidth = 0;
			numSeatWidth = 0;

			try
			{
				int parentWidth = parentSize.Width;
				int numSeats = displaySeats.Count;
				if (parentWidth<=0 || numSeats==0) return false;

				XFont playerNameFont = _seatFont ?? Font;
				// The seat number field is sized to fit text shaped like "00-00".
				seatNumFieldWidth = XPlatform.MeasureText(playerNameFont, "00-00", multiline: false).Width;

				// double size mWidth needed below for the MDash letter (printed double size so each side additionally half size) to not overlap:
				int averagePlayerNameWidth = CalcAveragePlayerNameWidth(displaySeats, playerNameFont);
				int tempSeatAndPlayerWidth = _mWidth + seatNumFieldWidth + _mHalfWidth + averagePlayerNameWidth;
				if (!XLog.Assert(tempSeatAndPlayerWidth>0, $"tempSeatAndPlayerWidth ({tempSeatAndPlayerWidth}) > 0")) return false;
				// Example: 12 + 50 + 6 + 100 = 168 per seat; a width of 800 gives 4 columns of 200
				// each.
				numColumns = Math.Max(1, parentWidth / tempSeatAndPlayerWidth);

				numSeatWidth = parentWidth / numColumns; // still not exact width as we may have a few pixel left over
				
				// Full screen shows as many lines as the given height holds.
				if (_seatingDisplayViewModel.ShowSeatsFullScreen) numVisibleLines = parentSize.Height / _lineHeight;
				else {
					numVisibleLines = 8; // in case app is not initialized yet or we don't have a parent
					if (_parentBlindsDisplayView is not null)
					{
						var blindsDisplayHeight = _parentBlindsDisplayView.ContentRect.Height;
						if (blindsDisplayHeight <= _lineHeight || _lineHeight <= 0)
						{
							numVisibleLines = 1;
						}
						else
						{
							// Otherwise the seats get a half or a quarter of the parent display
							// height; for example, height 400, a quarter and a line height of 20
							// give 5 lines.
							float seatViewPercentage = _seatingDisplayViewModel.SeatDisplayReplacePreviousNextBlinds ? 1/2f : 1/4f;
							numVisibleLines = (int)Math.Floor(blindsDisplayHeight * seatViewPercentage / _lineHeight);
							if (numVisibleLines<1) numVisibleLines=1;
						}
					}
				}

				bool showTableNum = seatDisplayOrder == SeatDisplayOrder.TableSeat;
				int seatIndex = 0;
				int currentTableNum = 0;

				// Repeats BuildContent's placement loop without drawing, so the heading and
				// row-break rules must stay identical in both places.
				while (seatIndex < numSeats)
				{
					numLines++;
					for(int col=0;col<numColumns;col++)
					{
						if (seatIndex >= numSeats) continue;
						SeatStatus seatStatus = displaySeats[seatIndex];
						var seatedPlayerStatus = seatStatus?.SeatedPlayerStatus;
						// A seat without a seated player makes the layout invalid, so BuildContent
						// retries later.
						if (seatedPlayerStatus is null) return false;
						TableSeat tableSeat = seatStatus.Seat;
						if (showTableNum && currentTableNum != tableSeat.TableNum)
						{
							if (currentTableNum!=0 && col>0)
							{
								col=0;
								numLines++;
							}
							numLines++;
							currentTableNum = tableSeat.TableNum;
						}
						seatIndex++;
					}
				}
			}
			catch (Exception e){XLog.Error(e); if (numColumns == 0) return false;}
			// After a caught exception, returns true with whatever values were set up to that
			// point, unless no column count was worked out yet.
			return true;
		}
		/// <summary>
		/// Estimates a typical name width from the midpoint of the mean and longest name lengths,
		/// measured as a run of 'x', but never less than 8 'x'. Example: 60 characters over 6
		/// players gives a mean of 10; with a longest of 16 the width of 13 'x' is used.
		/// </summary>
		int CalcAveragePlayerNameWidth(IReadOnlyList<SeatStatus> displaySeats, XFont playerNameFont)
		{
			var char8 = new string('x', 8);
			int minPlayerNameWidth = XPlatform.MeasureText(playerNameFont, char8, multiline: false).Width;
			int playerNameCharCount=0;
			int playerCount=0;
			int longestPlayerNameCount = 0;
			foreach(var displaySeat in displaySeats) 
			{
				if (!displaySeat.IsOccupiedSeat) continue;
				playerCount++;
				int nameLength = displaySeat.FormatPlayerName(_seatingDisplayViewModel.PlayerNameFormat).Length;
				playerNameCharCount+=nameLength;
				if (longestPlayerNameCount<nameLength) longestPlayerNameCount=nameLength;
			}
			if (playerCount>0 && playerNameCharCount>0 && longestPlayerNameCount>0)
			{
				int avarageCharCount = (int)((playerNameCharCount/playerCount+longestPlayerNameCount)*0.5f);
				var charAv = new string('x',avarageCharCount);
				int avaragePlayerNameWidth = XPlatform.MeasureText(playerNameFont, charAv, multiline: false).Width;
				if (avaragePlayerNameWidth > minPlayerNameWidth) minPlayerNameWidth = avaragePlayerNameWidth;
			}
			return minPlayerNameWidth;
		}

		/// <summary>
		/// Pixels scrolled per animation step. If lineHeight/8 is 3 or less, the user speed is used
		/// directly. Example: a line height of 48 gives a step of 6 and a fraction of 2; user speed
		/// 5 then gives 10, and user speed 1 gives 2. The result is never below 1 in that branch.
		/// </summary>
		public static int GetYDelta(int lineHeight,int userSpeed)
		{
			int scrollDownStepSpeed = lineHeight/8;
			
			int yDelta;
			if (scrollDownStepSpeed <= 3) yDelta = userSpeed;
			else 
			{
				int speedFraction = scrollDownStepSpeed/3; if (speedFraction<1) speedFraction=1;
				int addedSpeed = speedFraction*(userSpeed-3);
				yDelta = scrollDownStepSpeed + addedSpeed; if (yDelta < 1) yDelta=1;
			}
			return yDelta;
		}
		void StartAnimation()
		{
			_pathAnimator.StartAnimation();
			_delayedBuildContent.Start(); // setScrollandCont ("don't start scrolling until last line completely written")
		}
		void StopAnimation()
		{
			_pathAnimator.StopAnimation();
			_delayedBuildContent.Start(); // setScrollandCont ("don't start scrolling until last line completely written")
		}

		void OnSeatDisplayAnimationIntervalChanged() => _pathAnimator.AnimationInterval = _seatingDisplayViewModel.SeatDisplayAnimationInterval;
		void OnSeatDisplayScrollSpeedChanged() => _pathAnimator.YDelta = GetYDelta(_lineHeight,_seatingDisplayViewModel.SeatDisplayScrollSpeed);
		/// <summary>
		/// Clearing the font forces CalcLayoutParams to recompute all metrics on the next layout.
		/// </summary>
		void OnSeatDisplayTextSizeChanged()
		{
			_seatFont = null;
			RequiresLayout();
		}
		/// <summary>
		/// Sends an outline size of 0 when outlined text is switched off.
		/// </summary>
		void OnSeatDisplayOutlineTextChanged() => _pathAnimator.OutlineSize = _seatingDisplayViewModel.SeatDisplayOutlineText ? _outlineSize : 0;		
		/// <summary>
		/// Every view-model property change, including those bound above, also schedules a layout.
		/// </summary>
		void OnPropertyChangedRequiresLayout(object sender, PropertyChangedEventArgs e) => RequiresLayoutDelayed();
	}
}
