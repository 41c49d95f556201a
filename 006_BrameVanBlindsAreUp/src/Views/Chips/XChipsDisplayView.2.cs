/*
 * Lays out one chip image per shown chip, as large as the space allows up to MaxChipSize, in a
 * square-ish grid or a single line, centered in the available area. The schedule and chip-list
 * setters rewire handlers; format flag changes, collection changes and ShowChip changes all
 * trigger a delayed rebuild. Rebuilds run on the UI thread, recreate every child and refresh
 * ChipCount. LayoutContent picks row and column counts, derives one chip size from the tile size
 * and centers a partial last row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Specialized;

using Common.Lang.CSharp.ExtensionMethods;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Drawing.XGraphics;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Views.Chips;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipsDisplayView : XLinearLayoutView
	{
		//Constructor
		public XChipsDisplayView()
		{
			// Default chip size is used when neither dimension is constrained; the maximum is ten
			// font heights.
			_defaultChipSize = XFont.DefaultFont.Height;
			_maxChipSize = (int)(XFont.DefaultFont.Height * 10.0F);
			VerticalScrolling = false;
			Orientation = XOrientation.Horizontal;
			WrapContents = true;
			ChipCount = 0;
			Padding = new XThickness(0, 6);
		}

		//Properties
		public XBlindSchedule BlindSchedule
		{
			set
			{
				if(_schedule != null)
				{
					_schedule.PropertyChanged -= _schedule_PropertyChanged;
				}
				_schedule = value;
				if(_schedule != null)
				{
					_schedule.PropertyChanged += _schedule_PropertyChanged;
				}
				// Passing through ChipList rewires the list handlers and rebuilds immediately.
				ChipList = _schedule?.ChipList;
			}
		}

		public XChipList ChipList
		{
			set
			{
				if(_chipList != null)
				{
					//Remove event handlers on chiplist
					_chipList.CollectionChanged -= _chipList_CollectionChanged;
					_chipList.ChipChanged -= _chipList_ChipChanged;
				}

				_chipList = value;

				if(_chipList != null)
				{
					//Add event handlers on chiplist
					_chipList.CollectionChanged += _chipList_CollectionChanged;
					_chipList.ChipChanged += _chipList_ChipChanged;
				}

				UpdateChipDisplay();
			}
		}

		private void _schedule_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
			{
				case nameof(XBlindSchedule.FormatChipValuesAsCurrency):
				case nameof(XBlindSchedule.FormatChipValuesAs100ths):
					// Only the value-formatting flags change how chip images render.
					UpdateChipDisplayDelayed();
					break;
				default:
					break;
			}
		}

		private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateChipDisplayDelayed();
		}

		private void _chipList_ChipChanged(object sender, XChipEventArgs e)
		{
			if(e.PropertyName == "ShowChip")
			{
				UpdateChipDisplayDelayed();
			}
		}

		public bool SingleLineLayout
		{
			get { return _singleLineLayout; }
		}

		public int MaxChipSize
		{
			get { return _maxChipSize; }
			set
			{
				_maxChipSize = value;
				RequiresLayout();
			}
		}

		public int ChipCount
		{
			get { return Get<int>(0); }
			set { Set(value); }
		}

		private bool SquareLayout { get { return !SingleLineLayout; } }

		//Event handlers
		protected override Size LayoutContent(Rectangle availableContentRect, bool measureOnly)
		{
			/*
				-Try making chips as big as possible
				-Where I can't, arrange them square-ish
				-Center up the grid
			 */

			int contentWidth = availableContentRect.Width;
			int contentHeight = availableContentRect.Height;

			int chipCount = ChildViews.Count;

			// Nothing to lay out, so an empty size is returned without touching _numRows or
			// _numCols.
			if(contentWidth <= 0 || contentHeight <= 0 || chipCount == 0)
			{
				return Size.Empty;
			}

			if(XObject.IsUnconstrained(contentWidth) && XObject.IsUnconstrained(contentHeight))
			{
				// With no limits at all, the chips form one row at the default chip size.
				contentWidth = chipCount * _defaultChipSize;
				contentHeight = _defaultChipSize;
			}
			else if(XObject.IsUnconstrained(contentHeight))
			{
				contentHeight = contentWidth * chipCount;
			}
			else if(XObject.IsUnconstrained(contentWidth))
			{
				contentWidth = contentHeight * chipCount;
			}

			bool constrainedView = !XObject.IsUnconstrained(MaximumViewWidth);

			if(constrainedView)
			{
				// MaximumViewWidth caps the width, and later decides how many columns fit.
				contentWidth = Math.Min(contentWidth, MaximumViewWidth);
			}

			_numRows = 0;
			_numCols = 0;

			if(SquareLayout)
			{
				// Added before Math.Round so fractional quotients round up (10/4 = 2.5 → 2.999 →
				// 3) while exact ones stay (3.0 → 3.499 → 3).
				const double adjustmentFactor = 0.499; //Error factor, add the hard to round borderline values

				//Make the width the constrained factor
				if(constrainedView)
				{
					// Width 300 with max chip 40 gives 7 columns; 10 chips want ceil(sqrt 10) = 4,
					// so 4 columns and round(2.5 + 0.499) = 3 rows.
					int maxCols = contentWidth / _maxChipSize;

					int squareColCount = (int) Math.Ceiling(Math.Sqrt(chipCount));

					_numCols = Math.Min(squareColCount, maxCols);
					if(_numCols == 0)
					{
						_numCols = 1;
					}

					_numRows = (int) Math.Round(chipCount / (double)(_numCols) + adjustmentFactor); //Rounding up if necessary
					if(_numRows == 0)
					{
						_numRows = 1;
					}
				}
				else if(contentWidth > contentHeight)
				{
					//Solve: aspect ratio = rows / cols
					_numRows = (int) Math.Round(Math.Sqrt(chipCount * (double) contentHeight / contentWidth));
					if(_numRows == 0)
					{
						_numRows = 1;
					}

					_numCols = (int) Math.Round(chipCount / (double)(_numRows) + adjustmentFactor); //Rounding up if necessary
					if(_numCols == 0)
					{
						_numCols = 1;
					}
				}
				else
				{
					//Solve: aspect ratio = rows / cols
					_numCols = (int) Math.Round(Math.Sqrt(chipCount * (double) contentWidth / contentHeight));
					if(_numCols == 0)
					{
						_numCols = 1;
					}

					_numRows = (int) Math.Round(chipCount / (double)(_numCols) + adjustmentFactor); //Rounding up if necessary
					if(_numRows == 0)
					{
						_numRows = 1;
					}
				}

				//Linear cases
				if(_numRows == 1)
				{
					// A single row or column holds every chip.
					_numCols = chipCount;
				}
				else if(_numCols == 1)
				{
					_numRows = chipCount;
				}

				//Make sure all chips are covered
				//systemError
				if(!XLog.Assert(chipCount <= (_numCols * _numRows)))
				{
					_numRows++;
				}
			}
			else
			{
				if(contentWidth > contentHeight)
				{
					// Single-line mode runs along the longer side.
					_numCols = chipCount;
					_numRows = 1;
				}
				else
				{
					_numCols = 1;
					_numRows = chipCount;
				}
			}

			int tileWidth = contentWidth / _numCols;
			int tileHeight = contentHeight / _numRows;
			// Tiles must be square, so the smaller tile side wins: 400×100 over 6×2 gives tiles
			// 66×50 and chips of 50 unless MaxChipSize is smaller.
			int chipSize = Math.Min(_maxChipSize, Math.Min(tileWidth, tileHeight));
			Size tableLayoutSize = new Size(_numCols * chipSize, _numRows * chipSize);

			if(!measureOnly)
			{
				Rectangle contentLayoutRect = availableContentRect.CenterRectangle(tableLayoutSize);

				Rectangle childRect = new Rectangle(0, 0, chipSize, chipSize);
				for(int x = 0, y = 0; y < _numRows && x < chipCount; y++)
				{
					int childXOfffset = 0;
					// A partial last row gets an offset of half the unused width; 10 chips in 4
					// columns put 2 chips in row 3, shifted right by (layout width − 2 chip sizes)
					// / 2.
					if(y > 0 && y == _numRows - 1 && x > (chipCount - _numCols)) //If last column && child index is index of last column
					{
						int width = (chipCount - x) * chipSize;
						childXOfffset = (contentLayoutRect.Width - width) / 2; //Offset is the leftover / 2 in pixels
					}

					for(int col = 0; col < _numCols && x < chipCount; x++, col++)
					{
						//Position the cells
						childRect.Location = new Point(contentLayoutRect.X + col * chipSize + childXOfffset, contentLayoutRect.Y + y * chipSize);
						// Children fill the grid in row-major order, one chip-sized square each.
						ChildViewAt(x).ViewRect = childRect;
					}
				}
			}

			return tableLayoutSize;
		}

		///////////////////////////
		// Update chip display
		//
		private void UpdateChipDisplayDelayed()
		{
			if(_delayedUpdateChipDisplay == null)
			{
				// One delayed task is made on first use and restarted on every later change.
				_delayedUpdateChipDisplay = new XDelayedTask(() => UpdateChipDisplay(), 100, true);
			}
			_delayedUpdateChipDisplay.Start();
		}

		private void UpdateChipDisplay()
		{
			if(!XObject.OnUIThread)
			{
				// Rebuilds touch child views, so they are reposted to the UI thread.
				XObject.PostToUIThread(() => UpdateChipDisplay());
				return;
			}

			SuspendLayout();

			//Remove all view elements
			ChildViews.Clear();

			//Create the child views
			if(_chipList != null)
			{
				foreach(XChip chip in _chipList)
				{
					if(chip.ShowChip)
					{
						//Create the chip image
						var chipImage = new XChipImage(_schedule, chip);
						// LayoutContent later assigns each image its real square, so this size is
						// only a starting value.
						chipImage.ChipSize = Font.Height;
						chipImage.MarginsAll = 3;

						Add(chipImage);
					}
				}
			}
			// ChipCount always matches the number of chip images just added.
			ChipCount = ChildViewCount;

			ResumeLayout();
		}
	}
}
