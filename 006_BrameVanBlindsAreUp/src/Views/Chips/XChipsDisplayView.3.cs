/*
 * Shows the chips whose ShowChip is set as a grid of XChipImage views. Setting BlindSchedule
 * subscribes to the schedule's formatting properties and to the chip list. Any relevant change
 * rebuilds every child on the UI thread. LayoutContent picks a number of cells across and down and
 * one square cell size capped at MaxChipSize. It then centres the grid and centres a short last
 * row.
 */
using System;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Specialized;

namespace BrameVan.BlindsAreUp.Views.Chips
{
    public partial class XChipsDisplayView : XLinearLayoutView
    {
        #region Construction / Destruction 

        public XChipsDisplayView()
        {
            // Default cells are one font height wide and are used when no size limit is given. The
            // cap is 3.5 font heights.
            _defaultChipSize = XFont.DefaultFont.Height;
            _maxChipSize = (int)(XFont.DefaultFont.Height * 3.5);
            VerticalScrolling = false;
            Orientation = XOrientation.Horizontal;
            WrapContents = true;
            Padding = new XThickness(0, 6);
        }

        #endregion

        #region Internal Event Handlers 

        public XBlindSchedule BlindSchedule
        {
            // Old subscriptions are removed before both references are replaced. The display is
            // always rebuilt, and it is left empty for a null schedule.
            set
            {
                if (_schedule != null)
                {
                    _schedule.PropertyChanged -= _schedule_PropertyChanged;
                }

                if (_chipList != null)
                {
                    _chipList.CollectionChanged -= _chipList_CollectionChanged;
                    _chipList.ChipChanged -= _chipList_ChipChanged;
                }

                _schedule = value;
                _chipList = _schedule?.ChipList;

                if (_schedule != null)
                {
                    _schedule.PropertyChanged += _schedule_PropertyChanged;
                }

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
            // Only these two schedule properties cause a rebuild. Any other property change is
            // ignored.
            if (e.PropertyName == "FormatChipValuesAsCurrency" || e.PropertyName == "FormatChipValuesAs100ths")
            {
                UpdateChipDisplay();
            }
        }

        private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateChipDisplay();
        }

        private void _chipList_ChipChanged(object sender, XChipEventArgs e)
        {
            // Only ShowChip changes which chips appear. Other chip changes are left to each
            // XChipImage's own redraw.
            if (e.PropertyName == "ShowChip")
            {
                UpdateChipDisplay();
            }
        }

        #endregion

        #region Public Interface 

        public bool SingleLineLayout 
        {get {return _singleLineLayout;} }

        public int MaxChipSize
        {
            get
            {
                return _maxChipSize;
            }

            set
            {
                _maxChipSize = value;
                RequiresLayout();
            }
        }

        /// <summary>
        /// Grid layout is used whenever SingleLineLayout is false.
        /// </summary>
        private bool SquareLayout
        { get { return !SingleLineLayout; } }

        #endregion

        #region Internal Layout

        protected override Size LayoutContent(Rectangle availableContentRect, bool measureOnly)
        {
            int availableWidth = availableContentRect.Width;
            int availableHeight = availableContentRect.Height;
            int itemCount = ChildViews.Count;

            // No area or no chips gives an empty size.
            if (availableWidth <= 0 || availableHeight <= 0 || itemCount == 0)
            {
                return Size.Empty;
            }

            // Handle unconstrained height or width, chips should be square
            if (XObject.IsUnconstrained(availableWidth) && XObject.IsUnconstrained(availableHeight))
            {
                // With both sides unconstrained, the chips go in one line of default-size chips,
                // for example 5 chips at 20 px giving 100x20.
                availableWidth = itemCount * _defaultChipSize;
                availableHeight = _defaultChipSize;
            }
            else if (XObject.IsUnconstrained(availableHeight))
            {
                availableHeight = availableWidth * itemCount;
            }

            else if (XObject.IsUnconstrained(availableWidth))
            {
                availableWidth = availableHeight * itemCount;
            }

            // Total Size Constraint
            bool useTotalSizeConstraint = !XObject.IsUnconstrained(MaximumViewWidth);
            // A MaximumViewWidth limit caps the width and switches the grid calculation below to
            // one based on MaxChipSize.
            if (useTotalSizeConstraint)
            {
                availableWidth = Math.Min(availableWidth, MaximumViewWidth);
            }

            // Calculate how the chips should be laid out
            int itemsPerColumn, itemsPerRow;
            
            // Square chips
            if (SquareLayout)
            {
                // Adding 0.499 before rounding turns any fraction into a round-up while leaving
                // whole numbers alone: 7/3 = 2.33 becomes 2.83 and rounds to 3, but 2.0 becomes
                // 2.499 and rounds to 2.
                double roundUp = 0.499;

                // Calculate rows and columns which does not exceed cell size limits
                if (useTotalSizeConstraint)
                {
                    // Chips must not be larger than _maxChipSize
                    int maxItemsPerRow = availableWidth / _maxChipSize;

                    // The largest number of chips that can fit might not help our aspect ratio 
                    // so we use the smallest number of rows that guarantees a small aspect ratio
                    itemsPerColumn = (int)Math.Min(Math.Ceiling(Math.Sqrt(itemCount)), maxItemsPerRow);

                    // No stack smaller than one deep
                    if (itemsPerColumn == 0)
                    {
                        // itemsPerColumn divides the width, so it is the number of cells across.
                        // It is zero when the width is narrower than one max-size chip. Example:
                        // width 200, cap 35, 7 chips gives min(3, 5) = 3 across, and 7/3 + 0.499
                        // gives 3 down.
                        itemsPerColumn = 1;
                    }

                    // Now that we know the number of rows we can always make our cells as wide as we need 
                    itemsPerRow = (int)(Math.Round(itemCount / (double)itemsPerColumn + roundUp));

                    // No partial cells
                    if (itemsPerRow == 0)
                    {
                        itemsPerRow = 1;
                    }
                }
                // No total size constraint, figure out layout based on square cells
                else
                {
                    if (availableWidth > availableHeight)
                    {
                        // Wide area: cells down = round(sqrt(n·h/w)). For 8 chips in 400x100 that
                        // is round(1.41) = 1 down and 8 across.
                        itemsPerRow = (int)Math.Round(Math.Sqrt((itemCount * (double)availableHeight) / availableWidth));
                        if (itemsPerRow == 0)
                        {
                            itemsPerRow = 1;
                        }

                        itemsPerColumn = (int)(Math.Round(itemCount / (double)itemsPerRow + roundUp));

                        // No partial cells
                        if (itemsPerColumn == 0)
                        {
                            itemsPerColumn = 1;
                        }
                    }
                    else
                    {
                        // Tall or square area: cells across = round(sqrt(n·w/h)), and the cells
                        // down follow by rounding up.
                        itemsPerColumn = (int)Math.Round(Math.Sqrt((itemCount * (double)availableWidth) / availableHeight));

                        if (itemsPerColumn == 0)
                        {
                            itemsPerColumn = 1;
                        }

                        itemsPerRow = (int)(Math.Round(itemCount / (double)itemsPerColumn + roundUp));

                        if (itemsPerRow == 0)
                        {
                            itemsPerRow = 1;
                        }
                    }
                }

                // No empty rows/columns
                if (itemsPerRow == 1)
                {
                    // A single line is given every chip along its length, so no empty cells remain
                    // beside it.
                    itemsPerColumn = itemCount;
                }
                else if (itemsPerColumn == 1)
                {
                    itemsPerRow = itemCount;
                }

                // Must be room for one cell for every item
                if (!XLog.Assert(itemCount <= (itemsPerColumn * itemsPerRow)))
                {
                    // If the cells still cannot hold every chip, an assertion is logged and one
                    // more line is added downward.
                    itemsPerRow = itemsPerRow + 1;
                }
            }
            // Skinny chips - Single Row of Chips 
            else 
            {
                // The single line runs along the longer side of the area.
                if (availableWidth > availableHeight)
                {
                    // Single row
                    itemsPerColumn = itemCount;
                    itemsPerRow = 1;
                }
                else
                {
                    itemsPerColumn = 1;
                    itemsPerRow = itemCount;
                }
            }

            // Example: 400x100 with 8 across and 1 down gives cells 50 wide and 100 high. The cell
            // is the smallest of those two and the cap, say 35, so the result is 280x35.
            int widthPerCell = availableWidth / itemsPerColumn;
            int heightPerCell = availableHeight / itemsPerRow;

            // Size of the cell - biggest square we can fit
            int cellSize = Math.Min(_maxChipSize, Math.Min(widthPerCell, heightPerCell));
            Size resultSize = new Size(itemsPerColumn * cellSize, itemsPerRow * cellSize);

            if (!measureOnly)
            {
                // Center all items inside parent area
                Rectangle viewsRect = availableContentRect.CenterRectangle(resultSize);

                // One rectangle is reused, and only its location changes for each child.
                Rectangle itemRect = new Rectangle(0, 0, cellSize, cellSize);
                for (int viewIndex = 0, row = 0; row < itemsPerRow && viewIndex < itemCount; row++)
                {
                    // On the last row, if we don't have a full column of items, center them horizontally
                    int lastRowOffset = 0;
                    // The last line is centred when it is short. With 7 chips in a 3x3 grid, the
                    // last row starts at index 6 > 4, and its single chip is offset by (3c − c) /
                    // 2 = c. With 9 chips, 6 > 6 is false and no offset is applied.
                    if (row > 0 && row == itemsPerRow - 1 && viewIndex > (itemCount - itemsPerColumn))
                    {
                        int rowWidth = (itemCount - viewIndex) * cellSize;
                        lastRowOffset = (viewsRect.Width - rowWidth) / 2;
                    }

                    for (int column = 0; column < itemsPerColumn && viewIndex < itemCount; viewIndex++, column++)
                    {
                        itemRect.Location = new Point(viewsRect.X + column * cellSize + lastRowOffset, viewsRect.Y + row * cellSize);
                        ChildViewAt(viewIndex).ViewRect = itemRect;
                    }
                }
            }

            // Returns the grid's own size, not the available area.
            return resultSize;
        }

        /// <summary>
        /// Runs on the UI thread, reposting itself if needed. It discards all children and creates
        /// a fresh image for each chip with ShowChip set. A null list leaves the view empty.
        /// </summary>
        private void UpdateChipDisplay()
        {
            // Make sure we're on the UI thread
            if (!OnUIThread)
            {
                PostToUIThread(UpdateChipDisplay);
                return;
            }

            // Suspends layout so that clearing and refilling cause a single layout pass.
            SuspendLayout();
            ChildViews.Clear();

            if (_chipList != null)
            {
                foreach (XChip chip in _chipList)
                {
                    if (chip.ShowChip)
                    {
                        XChipImage chipImage = new XChipImage(_schedule, chip);
                        // The measured size comes from this view's font height, but LayoutContent
                        // assigns each image's ViewRect directly.
                        chipImage.ChipSize = Font.Height;
                        chipImage.MarginsAll = 3;
                        Add(chipImage);
                    }
                }
            }

            ResumeLayout();
        }

        #endregion
    }
}
