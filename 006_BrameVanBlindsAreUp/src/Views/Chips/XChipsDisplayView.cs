/*
 * Lays out chip images as a near-square grid, or as a single line, inside the space the parent
 * offers. Setting BlindSchedule also sets ChipList from it. List changes, ShowChip toggles and the
 * schedule's two formatting flags each schedule a deferred rebuild of one image per shown chip.
 * LayoutContent picks rows and columns from the chip count and the area's shape, then sizes square
 * cells capped at MaxChipSize and centers them.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipsDisplayView : XLinearLayoutView
	{
		private XBlindSchedule _schedule;
		private XChipList _chipList;
		private bool _singleLineLayout;
		private int _defaultChipSize;
		private int _maxChipSize;
		/// <summary>
		/// Grid shape from the latest LayoutContent call, reset and recomputed on every pass.
		/// </summary>
		private int _numRows;
		private int _numCols;
		private XDelayedTask _delayedUpdateChipDisplay;

		public XChipsDisplayView()
		{
			_defaultChipSize = XFont.DefaultFont.Height;
			_maxChipSize = (int)(XFont.DefaultFont.Height * 10);

			VerticalScrolling = false;
			Orientation = XOrientation.Horizontal;
			WrapContents = true;
			ChipCount = 0;
			Padding = new XThickness(0, 6);
		}

		public XBlindSchedule BlindSchedule
		{
			get => _schedule;
			set
			{
				if (_schedule != null)
				{
					_schedule.PropertyChanged -= _schedule_PropertyChanged;
				}

				_schedule = value;

				if (_schedule != null)
				{
					_schedule.PropertyChanged += _schedule_PropertyChanged;
				}

				// A null schedule also clears the chip list, which rebuilds to an empty view.
				ChipList = _schedule?.ChipList;
			}
		}

		public XChipList ChipList
		{
			get => _chipList;
			set
			{
				if (_chipList != null)
				{
					_chipList.CollectionChanged -= _chipList_CollectionChanged;
					_chipList.ChipChanged -= _chipList_ChipChanged;
				}

				_chipList = value;

				if (_chipList != null)
				{
					_chipList.CollectionChanged += _chipList_CollectionChanged;
					_chipList.ChipChanged += _chipList_ChipChanged;
				}

				UpdateChipDisplay();
			}
		}

		private void _schedule_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Chip images format their values from the schedule, so a change to either flag needs
			// them rebuilt.
			if (e.PropertyName is nameof(XBlindSchedule.FormatChipValuesAsCurrency) or
			                      nameof(XBlindSchedule.FormatChipValuesAs100ths))
			{
				UpdateChipDisplayDelayed();
			}
		}

		private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateChipDisplayDelayed();

		private void _chipList_ChipChanged(object sender, XChipEventArgs e)
		{
			if (e.PropertyName == nameof(XChip.ShowChip))
			{
				UpdateChipDisplayDelayed();
			}
		}

		public bool SingleLineLayout
		{
			get => _singleLineLayout;
			set
			{
				if (_singleLineLayout != value)
				{
					_singleLineLayout = value;
					this.RequiresLayout();
				}
			}
		}

		public int MaxChipSize
		{
			get => _maxChipSize;
			set
			{
				_maxChipSize = value;
				this.RequiresLayout();
			}
		}

		public int ChipCount
		{
			get => Get<int>();
			set => Set(value);
		}

		private bool SquareLayout
		{
			get => !SingleLineLayout;
			set => SingleLineLayout = !value;
		}

		protected override Size LayoutContent(Rectangle viewRect, bool dryRun)
		{
			var viewWidth = viewRect.Width;
			var viewHeight = viewRect.Height;
			var childCount = ChildViews.Count;

			// Returning here keeps the divisions by row and column counts below from ever seeing
			// zero chips.
			if (viewWidth <= 0 || viewHeight <= 0 || childCount == 0)
			{
				return Size.Empty;
			}

			if (XObject.IsUnconstrained(viewWidth) && XObject.IsUnconstrained(viewHeight))
			{
				// No size constraints from parent, use the default chip size.

				viewWidth = childCount * _defaultChipSize;
				viewHeight = _defaultChipSize;
			}
			else if (XObject.IsUnconstrained(viewHeight))
			{
				// Height is not set, make a square view.

				viewHeight = viewWidth * childCount; // Will be trimmed later.
			}
			else if (XObject.IsUnconstrained(viewWidth))
			{
				// Width is not set, make a square view.

				viewWidth = viewHeight * childCount; // Will be trimmed later.
			}
			// Else viewWidth and viewHeight are both constrained.

			// The MaxWidth is used to constrain the width to max chip size for
			// layouts that call this for dry runs before making wet runs.
			var checkMaxWidth = !XObject.IsUnconstrained(MaximumViewWidth);
			if (checkMaxWidth)
			{
				viewWidth = Math.Min(viewWidth, MaximumViewWidth);
			}

			_numRows = 0;
			_numCols = 0;

			if (SquareLayout)
			{
				// Adding 0.499 before rounding acts like a ceiling except on exact quotients: 7/3
				// = 2.33 becomes 3, while 6/3 = 2 stays 2.
				const double SQ_BIAS = 0.499;

				if (checkMaxWidth)
				{
					// Calculate the optimal number of columns by aiming for a square that fits
					// just under the max width.
					var maxCols = viewWidth / _maxChipSize;
					// For example, 10 chips in width 400 with MaxChipSize 100 give maxCols 4 and
					// idealCols 4, so 4 columns and round(2.5 + 0.499) = 3 rows.
					var idealCols = (int)Math.Ceiling(Math.Sqrt(childCount));

					_numCols = Math.Min(idealCols, maxCols);

					if(_numCols == 0)
					{
						_numCols = 1;
					}

					_numRows = (int)Math.Round(childCount / (double)_numCols + SQ_BIAS);

					if (_numRows == 0)
					{
						_numRows = 1;
					}
				}
				else if (viewWidth > viewHeight)
				{
					// 5 chips in 300 by 100 give round(sqrt(1.67)) = 1 row, and then 5 columns.
					_numRows = (int)Math.Round(Math.Sqrt(childCount * viewHeight / (double)viewWidth));

					if (_numRows == 0)
					{
						_numRows = 1;
					}

					_numCols = (int)Math.Round(childCount / (double)_numRows + SQ_BIAS);

					if (_numCols == 0)
					{
						_numCols = 1;
					}
				}
				else
				{
					// 7 chips in 200 by 200 give round(sqrt 7) = 3 columns and round(2.33 + 0.499)
					// = 3 rows.
					_numCols = (int)Math.Round(Math.Sqrt(childCount * viewWidth / (double)viewHeight));

					if (_numCols == 0)
					{
						_numCols = 1;
					}

					_numRows = (int)Math.Round(childCount / (double)_numCols + SQ_BIAS);

					if (_numRows == 0)
					{
						_numRows = 1;
					}
				}

				// A single row or column holds every chip, replacing the rounded count.
				if (_numRows == 1)
				{
					_numCols = childCount;
				}
				else if (_numCols == 1)
				{
					_numRows = childCount;
				}

				// If the grid still has fewer cells than chips, one more row is added.
				if (XLog.Assert(childCount <= _numCols * _numRows, nameof(LayoutContent), nameof(LayoutContent)) == false)
				{
					_numRows++;
				}
			}
			else
			{
				if (viewWidth > viewHeight)
				{
					_numCols = childCount;
					_numRows = 1;
				}
				else
				{
					_numCols = 1;
					_numRows = childCount;
				}
			}

			var chipWidth = viewWidth / _numCols;
			var chipHeight = viewHeight / _numRows;
			// Cells are square, limited by the tighter of width and height and capped at
			// MaxChipSize; 300 by 100 with 5 columns gives min(60, 100) = 60.
			var chipSize = Math.Min(_maxChipSize, Math.Min(chipWidth, chipHeight));

			// The grid's own size is returned, so the unconstrained estimates above are trimmed
			// here.
			var contentSize = new Size(_numCols * chipSize, _numRows * chipSize);

			// Avoid doing any layout if it's a dry run.
			if (dryRun == false)
			{
				var bounds = viewRect.CenterRectangle(contentSize);
				var chipRect = new Rectangle(0, 0, chipSize, chipSize);

				for (int h = 0, k = 0; k < _numRows && h < childCount; k++)
				{
					var xoffset = 0;

					// h counts the chips placed so far. With 7 chips in 3 by 3 cells, the last row
					// starts at h = 6, which exceeds 7 - 3, so its one chip is shifted by (198 -
					// 66) / 2 = 66.
					if (k > 0 && k == _numRows - 1 && h > (childCount - _numCols)) // Offset the last row to center it.
					{
						var contentWidth = (childCount - h) * chipSize;
						xoffset = (bounds.Width - contentWidth) / 2;
					}

					for (int j = 0; j < _numCols && h < childCount; h++, j++)
					{
						chipRect.Location = new Point(bounds.X + j * chipSize + xoffset, bounds.Y + k * chipSize);
						ChildViewAt(h).ViewRect = chipRect;
					}
				}
			}

			return contentSize;
		}

		private void UpdateChipDisplayDelayed()
		{
			// This task is not told to run on the UI thread, so UpdateChipDisplay posts itself
			// there when it is called from another thread.
			_delayedUpdateChipDisplay ??= new XDelayedTask(UpdateChipDisplay, 100);

			_delayedUpdateChipDisplay.Start();
		}

		private void UpdateChipDisplay()
		{
			if (!OnUIThread)
			{
				PostToUIThread(UpdateChipDisplay);
				return;
			}

			SuspendLayout();

			// Every child is discarded and recreated, in list order, from the chips whose ShowChip
			// is set.
			ChildViews.Clear();

			if (_chipList != null)
			{
				foreach (var chip in _chipList)
				{
					if (chip.ShowChip == false) continue;

					var chipImage = new XChipImage(_schedule, chip) { ChipSize = Font.Height, MarginsAll = 3 };

					Add(chipImage);
				}
			}

			// ChipCount matches the number of images just added, and is zero when there is no
			// list.
			ChipCount = ChildViewCount;
			ResumeLayout();
		}
	}
}
