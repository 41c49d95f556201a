/*
 * Arranges a container's children in a grid of rows and columns, with per-cell alignment and
 * column and row spans. The container is never touched directly: attaching, detaching, measuring,
 * placing and layout suspension all go through the XTableLayoutAdapter passed to the constructor.
 * Each row and column has a user size: -1 fits the content, -2 takes a share of spare space, and a
 * non-negative value is a weight for that spare space. LayoutChildViews first fixes the column
 * widths, then measures the rows against those widths, and finally walks the cells row by row to
 * place each child.
 */
using System.Drawing;
using System.Linq;

namespace XLib.Views
{
    public class XTableLayout<TContainer, TChild>
    {
        //
        // LifeCycle
        //

        public XTableLayout(
            TContainer container,
            int rowCount,
            int columnCount,
            XTableLayoutAdapter<TContainer, TChild> tableLayoutAdapter)
        {
            XLog.AssertArgumentNotNull(tableLayoutAdapter, nameof(tableLayoutAdapter));

            _container = container;
            _tableLayoutAdapter = tableLayoutAdapter;

            // The adapter is attached before ResizeTable, which already calls it to suspend layout
            // and enumerate the container's children.
            _tableLayoutAdapter.OnAttach(this, container);

            ResizeTable(rowCount, columnCount);
        }

        //
        // Public properties
        //

        public bool WidthFillParent
        {
            get { return _widthFillParent; }
            set
            {
                if (_widthFillParent != value)
                {
                    _widthFillParent = value;
                    RequiresLayout();
                }
            }
        }

        public bool HeightFillParent
        {
            get { return _heightFillParent; }
            set
            {
                if (_heightFillParent != value)
                {
                    _heightFillParent = value;
                    RequiresLayout();
                }
            }
        }

        public TChild Add(TChild child)
        {
            int row = 0;
            int col = 0;

            // Searches row-major for an empty cell. When every cell is used, it returns the row
            // just past the end at column 0, so the table grows by one row. Example: a full 2x3
            // table gets the new child at (2,0) and becomes 3x3.
            NextFreeCellPosition(ref row, ref col);
            SetCellView(row, col, child);

            return child;
        }

        public void Remove(TChild child)
        {
            if (_table.Contains(child))
            {
                _table.Remove(child);
            }

            // The adapter is asked to detach the child even when it was not found in the table.
            _tableLayoutAdapter.RemoveChild(_container, child);
        }

        public void Clear()
        {
            // Shrinking to 0x0 leaves nothing in the table, so ResizeTable detaches every child of
            // the container.
            ResizeTable(0, 0);

            RequiresLayout();
        }

        protected void RequiresLayout()
        {
            _tableLayoutAdapter.RequiresLayout(_container);
        }

        protected void SuspendLayout()
        {
            _tableLayoutAdapter.SuspendLayout(_container);
        }
        protected void ResumeLayout()
        {
            _tableLayoutAdapter.ResumeLayout(_container);
        }

        /// <summary>
        /// Sizes above this threshold count as having no limit on that axis.
        /// </summary>
        public static bool IsUnconstrained(int value)
        {
            return value > 1073741823;
        }

        public int RowCount
        {
            get { return _table.RowCount; }
            set
            {
                // ResizeTable detaches any container child that the resized table no longer holds.
                ResizeTable(value, ColumnCount);

                RequiresLayout();
            }
        }

        public int ColumnCount
        {
            get { return _table.ColumnCount; }
            set
            {
                ResizeTable(RowCount, value);

                RequiresLayout();
            }
        }

        public XContentAlignment DefaultCellAlignment
        {
            get { return _defaultCellAlignment; }
            set
            {
                // Default is rejected because cells with Default alignment resolve to this value.
                // A failed assert keeps the old value and skips layout.
                if (!XLog.Assert(
                    value != XContentAlignment.Default,
                    "DefaultCellAlignment must be a value other than 'Default'",
                    nameof(DefaultCellAlignment)))
                {
                    return;
                }

                _defaultCellAlignment = value;

                RequiresLayout();
            }
        }

        //
        // Public methods (using Column Row)
        //

        public TChild GetCellView(int r, int c)
        {
            return _table.Get(r, c);
        }

        public void SetCellView(int r, int c, TChild child)
        {
            ResizeTableToInclude(r, c);

            // The cell is grown first so that reading it here is in range even for a position
            // beyond the current size.
            TChild oldView = _table.Get(r, c);

            // Putting null into an empty cell, or the child already in this cell, changes nothing
            // and requests no layout.
            if (oldView is null && child is null)
                return;

            if (oldView is not null && ReferenceEquals(oldView, child))
                return;

            // A child already in the table is moved: its old cell is cleared and it stays attached
            // to the container. Any view that was in the target cell is detached from the
            // container.
            if (child is not null && _table.Contains(child))
            {
                _table.Remove(child);

                if (oldView is not null)
                {
                    _tableLayoutAdapter.RemoveChild(_container, oldView);
                }
            }
            else
            {
                if (oldView is not null)
                {
                    _tableLayoutAdapter.RemoveChild(_container, oldView);
                }

                if (child is not null)
                {
                    _tableLayoutAdapter.AddChild(_container, child);
                }
            }

            // In both branches the cell is then overwritten, so a null child simply empties it.
            _table.Set(r, c, child);
            RequiresLayout();
        }

        public void SetCellView(int r, int c, TChild child, XContentAlignment alignment)
        {
            // The alignment is set first. SetCellAlignment also grows the table, so this overload
            // accepts cells beyond the current size too.
            SetCellAlignment(r, c, alignment);
            SetCellView(r, c, child);
        }

        public Point GetViewPosition(TChild child)
        {
            // GetPositionOf gives the column in X and the row in Y. X is -1 for a child not in the
            // table, which the child-based methods below check.
            return _table.GetPositionOf(child);
        }

        public int GetColumnOfChild(TChild child)
        {
            return _table.GetPositionOf(child).X;
        }

        public void SetCellAlignment(int r, int c, XContentAlignment alignment)
        {
            ResizeTableToInclude(r, c);
            // An alignment can be stored for an empty cell and then applies to whatever view is
            // placed there later.
            _cellAlignments.Set(r, c, alignment);
        }

        public void SetCellAlignment(TChild child, XContentAlignment alignment)
        {
            Point pt = _table.GetPositionOf(child);
            // A child that is not in the table fails the assert, and nothing is stored.
            if (!XLog.Assert(pt.X != -1, nameof(SetCellAlignment), nameof(SetCellAlignment)))
            {
                return;
            }

            _cellAlignments.Set(pt.Y, pt.X, alignment);
        }


        public XContentAlignment GetCellAlignment(int r, int c)
        {
            XContentAlignment align = _cellAlignments.Get(r, c);
            // Default in a cell means the table-wide DefaultCellAlignment.
            if (align == XContentAlignment.Default)
            {
                align = DefaultCellAlignment;
            }

            return align;
        }

        public XContentAlignment GetCellAlignment(TChild child)
        {
            Point pt = _table.GetPositionOf(child);

            // A child not in the table gets the table-wide default.
            if (pt.X == -1)
                return DefaultCellAlignment;

            return GetCellAlignment(pt.Y, pt.X);
        }

        public void SetRowSpan(int r, int c, int span)
        {
            // Unlike SetCellAlignment, the span setters do not grow the table. A span above 1
            // widens the cell during layout, and a negative span counts back from the end, so -1
            // reaches the last row or column.
            _rowSpans.Set(r, c, span);
        }

        public void SetColSpan(int r, int c, int span)
        {
            _colSpans.Set(r, c, span);
        }

        public void SetColSpan(TChild child, int span)
        {
            Point pt = _table.GetPositionOf(child);
            if (!XLog.Assert(pt.X != -1, nameof(SetColSpan), nameof(SetColSpan)))
            {
                return;
            }

            _colSpans.Set(pt.Y, pt.X, span);
        }

        //
        // Public methods (Row Height/Col Width Code)
        //

        private void ResizeTable(int rows, int columns)
        {
            // All four grids keep the same dimensions, so any (row, column) read during layout is
            // valid in each of them.
            _table.ResizeTo(rows, columns);
            _cellAlignments.ResizeTo(rows, columns);

            _colSpans.ResizeTo(rows, columns);
            _rowSpans.ResizeTo(rows, columns);

            // User sizes keep their existing prefix; new rows and columns start at -1.
            ResizeUserRowHeights();
            ResizeUserColumnWidths();

            SuspendLayout();

            // Any container child not held in the resized table is detached, which keeps the
            // container's children and the table contents in step.
            foreach (TChild childView in _tableLayoutAdapter.Children(_container))
            {
                if (!_table.AllValues.Contains(childView))
                {
                    _tableLayoutAdapter.RemoveChild(_container, childView);
                }
            }

            ResumeLayout();
        }

        private void ResizeTableToInclude(int r, int c)
        {
            // Nothing happens when (r, c) is already inside. Otherwise each dimension grows only
            // as far as needed; for example, a 2x2 table asked for (0,4) becomes 2x5.
            if (r < RowCount && c < ColumnCount)
            {
                return;
            }

            var newRowCount = System.Math.Max(RowCount, r + 1);
            var newColumnCount = System.Math.Max(ColumnCount, c + 1);

            ResizeTable(newRowCount, newColumnCount);
        }

        public float GetRowHeight(int r)
        {
            // A single row ignores its stored height and follows HeightFillParent: -2 to fill, -1
            // to fit the content.
            if (RowCount == 1)
            {
                return HeightFillParent ? -2f : -1f;
            }

            // Rows outside the array report -1, which fits the content.
            if (_userRowHeights == null ||
                r < 0 ||
                r >= _userRowHeights.Length)
            {
                return -1f;
            }

            return _userRowHeights[r];
        }

        public void SetRowHeight(int r, float height)
        {
            if (!XLog.Assert(r >= 0, nameof(SetRowHeight), nameof(SetRowHeight)))
            {
                return;
            }

            // The accepted values are -1 to fit the content, -2 for a share of spare space, or any
            // non-negative weight.
            if (!XLog.Assert(height >= 0f || height == -1f || height == -2f,
                nameof(SetRowHeight), nameof(SetRowHeight)))
            {
                return;
            }

            // Setting RowCount also resizes _userRowHeights, so the index below is then in range.
            if (r >= RowCount)
                RowCount = r + 1;

            _userRowHeights[r] = height;

            RequiresLayout();
        }

        public void SetAllRowHeights(float height)
        {
            if (!XLog.Assert(height >= 0f || height == -1f || height == -2f,
                nameof(SetAllRowHeights), nameof(SetAllRowHeights)))
            {
                return;
            }

            // Requires the array length to match RowCount. Unlike SetRowHeight, this adds no rows.
            if (!XLog.Assert(_userRowHeights != null && _userRowHeights.Length == RowCount,
                nameof(SetAllRowHeights), nameof(SetAllRowHeights)))
            {
                return;
            }

            for (int i = 0; i < _userRowHeights.Length; i++)
            {
                _userRowHeights[i] = height;
            }

            RequiresLayout();
        }

        public void SetRowHeights(params float[] heights)
        {
            // Heights apply to rows 0, 1, ... in order. The table grows when more heights are
            // given than there are rows, and rows past the list keep their sizes.
            for (int i = 0; i < heights.Length; i++)
            {
                SetRowHeight(i, heights[i]);
            }
        }

        private void ResizeUserRowHeights()
        {
            int count = RowCount;

            // The array is reallocated only when the row count has changed.
            if (_userRowHeights != null && _userRowHeights.Length == count)
            {
                return;
            }

            float[] heights = new float[count];
            for (int i = 0; i < count; i++)
            {
                heights[i] = -1f;
            }

            if (_userRowHeights != null)
            {
                // Heights are kept for the rows that survive; a shrink drops the trailing ones.
                for (int i = 0; i < System.Math.Min(_userRowHeights.Length, count); i++)
                {
                    heights[i] = _userRowHeights[i];
                }
            }

            _userRowHeights = heights;
        }

        public float GetColumnWidth(int c)
        {
            if (ColumnCount == 1)
            {
                // A single column ignores its stored width and follows WidthFillParent.
                return WidthFillParent ? -2f : -1f;
            }

            if (_userColumnWidths == null ||
                c < 0 ||
                c >= _userColumnWidths.Length)
            {
                return -1f;
            }

            return _userColumnWidths[c];
        }

        public void SetColumnWidth(int c, float width)
        {
            if (!XLog.Assert(c >= 0, nameof(SetColumnWidth), nameof(SetColumnWidth)))
            {
                return;
            }

            // Same accepted values as for rows; growing ColumnCount first keeps the index below in
            // range.
            if (!XLog.Assert((width >= 0f || width == -1f || width == -2f),
                nameof(SetColumnWidth), nameof(SetColumnWidth)))
            {
                return;
            }

            if (c >= ColumnCount)
                ColumnCount = c + 1;

            _userColumnWidths[c] = width;
            RequiresLayout();
        }

        public void SetAllColumnWidths(float width)
        {
            if (!XLog.Assert(width >= 0f || width == -1f || width == -2f,
                nameof(SetAllColumnWidths), nameof(SetAllColumnWidths)))
            {
                return;
            }

            // Requires the array length to match ColumnCount; no columns are added.
            if (!XLog.Assert(_userColumnWidths != null && _userColumnWidths.Length == ColumnCount,
                nameof(SetAllColumnWidths), nameof(SetAllColumnWidths)))
            {
                return;
            }

            for (int i = 0; i < _userColumnWidths.Length; i++)
            {
                _userColumnWidths[i] = width;
            }

            RequiresLayout();
        }

        public void SetColumnWidths(params float[] widths)
        {
            // Widths apply to columns 0, 1, ... in order, and the table grows as needed.
            for (int i = 0; i < widths.Length; i++)
            {
                SetColumnWidth(i, widths[i]);
            }
        }

        private void ResizeUserColumnWidths()
        {
            int count = ColumnCount;
            // Resized like the row heights: a preserved prefix, and -1 for new columns.
            if (_userColumnWidths != null && _userColumnWidths.Length == count)
            {
                return;
            }

            float[] widths = new float[count];
            for (int i = 0; i < count; i++)
            {
                widths[i] = -1f;
            }

            if (_userColumnWidths != null)
            {
                for (int i = 0; i < System.Math.Min(_userColumnWidths.Length, count); i++)
                {
                    widths[i] = _userColumnWidths[i];
                }
            }

            _userColumnWidths = widths;
        }

        public System.Drawing.Size Layout(Rectangle bounds, bool measureOnly)
        {
            // Degenerate bounds or an empty grid measure as zero without touching any child.
            if (bounds.Width < 1 || bounds.Height < 1)
            {
                return Size.Empty;
            }

            if (RowCount == 0 || ColumnCount == 0)
            {
                return Size.Empty;
            }

            // Children are placed relative to the container origin; bounds supplies only the width
            // and height.
            Rectangle rect = new Rectangle(0, 0, bounds.Width, bounds.Height);
            return LayoutChildViews(rect, measureOnly);
        }

        public static readonly Size UnconstrainedSize = XObject.UnconstrainedSize;

        //
        // protected methods
        //

        protected Size LayoutChildViews(Rectangle rect, bool measureOnly)
        {
            int columnCount = ColumnCount;
            int rowCount = RowCount;

            // Working arrays are kept between calls and reallocated only when the counts change.
            // Every slot used below is written before it is read.
            if (_colWidths == null || _colWidths.Length != columnCount)
            {
                _colWidths = new int[columnCount];
            }

            if (_rowHeights == null || _rowHeights.Length != rowCount)
            {
                _rowHeights = new int[rowCount];
            }

            if (_colWeights == null || _colWeights.Length != columnCount)
            {
                _colWeights = new float[columnCount];
            }

            if (_rowWeights == null || _rowWeights.Length != rowCount)
            {
                _rowWeights = new float[rowCount];
            }

            // Cached sizes are reset before reuse. A cell that the row pass does not measure then
            // reads as empty, and its child is measured during placement.
            _preferredSizes.ClearValues();
            _preferredSizes.ResizeTo(rowCount, columnCount);

            //
            // Ensure layout w,h are 0 or above
            //

            int mw = System.Math.Max(0, rect.Width);
            int mh = System.Math.Max(0, rect.Height);

            //
            // Determine what constraints we have on our table layout
            //

            bool fillParentWidth;
            bool fillParentHeight;

            // The adapter can force both axes to fill. Otherwise an axis fills when its flag is
            // set, or when this is a real layout with a bounded size. Measuring alone therefore
            // reports the content size.
            if (_tableLayoutAdapter.ForceFillParent(_container))
            {
                fillParentWidth = true;
                fillParentHeight = true;
            }
            else
            {
                fillParentWidth = WidthFillParent || (!measureOnly && !IsUnconstrained(mw));
                fillParentHeight = HeightFillParent || (!measureOnly && !IsUnconstrained(mh));
            }

            // "intrinsic" mode is when the dimension isn't unconstrained or fill_parent.
            // we are computing the intrinsic size when all the children are returning their "preferred" sizes.
            bool isIntrinsicWidth = IsUnconstrained(mw) || !fillParentWidth;
            bool isIntrinsicHeight = IsUnconstrained(mh) || !fillParentHeight;

            //
            // Determine our column widths and row heights
            //

            if (columnCount == 1 & fillParentWidth && !IsUnconstrained(mw))
            {
                // for a single column, use the width given to us
                _colWidths[0] = mw;
            }
            else
            {
                // compute column widths

                // firstly, compute the maximum width of the children - according to each column
                int maxWidth = 0;
                // Counts the columns measured here, meaning every column in intrinsic mode or one
                // with width -1. The others are user-sized: their width starts at 0 and comes only
                // from spare space.
                int nonUserRowCount = 0;
                for (int i = 0; i < columnCount; i++)
                {
                    int colWidth = 0;
                    if (isIntrinsicWidth || GetColumnWidth(i) == -1f)
                    {
                        // find the maximum measured width of the children in this column - for each row
                        for (int j = 0; j < rowCount; j++)
                        {
                            TChild child = _table.Get(j, i);
                            if (child != null && _tableLayoutAdapter.IsVisibleOrRemainsWhenInvisible(child))
                            {
                                int childWidth = _tableLayoutAdapter.Measure(child, UnconstrainedSize).Width;
                                // A spanning child's width is split evenly across its span but
                                // counted only in the column that holds it. For example, a child
                                // 300 wide over 3 columns adds 100 here.
                                int numCols = _colSpans.Get(j, i);
                                if (numCols > 1)
                                {
                                    childWidth /= numCols;
                                }

                                colWidth = System.Math.Max(colWidth, childWidth);
                            }
                        }

                        maxWidth += colWidth;
                        nonUserRowCount++;
                    }

                    _colWidths[i] = colWidth;
                }

                // Measured columns wider than the bounds are shrunk in proportion to their widths;
                // user-sized columns get weight 0 and stay at 0. Example: 200 and 100 fitted into
                // 150 give 100 and 50.
                if (!IsUnconstrained(mw) && maxWidth > mw)
                {
                    for (int i = 0; i < columnCount; i++)
                    {
                        if (isIntrinsicWidth || GetColumnWidth(i) == -1f)
                        {
                            _colWeights[i] = _colWidths[i];
                        }
                        else
                        {
                            _colWeights[i] = 0f;
                        }
                    }

                    CalcWeightedSizesToFit(mw, _colWeights, _colWidths);
                }

                // Columns not measured above are the user-sized ones.
                int numUserColumnWidths = columnCount - nonUserRowCount;

                if (!isIntrinsicWidth && numUserColumnWidths > 0)
                {
                    // Spare space is whatever the measured columns left. -2 counts as weight 1, -1
                    // keeps its measured width, and any other value is a weight. Example: widths
                    // -1 (measured 80), -2 and -2 in 300 give 80, 110 and 110.
                    int spaceLeft = System.Math.Max(0, mw - maxWidth);
                    if (spaceLeft > 0)
                    {
                        for (int i = 0; i < columnCount; i++)
                        {
                            float colSize = GetColumnWidth(i);
                            if (colSize == -2f)
                            {
                                _colWeights[i] = 1f;
                            }
                            else if (colSize == -1f)
                            {
                                _colWeights[i] = 0f;
                            }
                            else
                            {
                                _colWeights[i] = colSize;
                            }
                        }

                        CalcWeightedSizesToFit(spaceLeft, _colWeights, _colWidths);
                    }
                }
                else if (fillParentWidth && !IsUnconstrained(mw))
                {
                    // Reached only when no column is user-sized, since a bounded fill is never
                    // intrinsic. Measured widths are scaled to use exactly the full width; for
                    // example, 50 and 150 in 400 give 100 and 300.
                    for (int i = 0; i < columnCount; i++)
                    {
                        _colWeights[i] = _colWidths[i];
                    }

                    CalcWeightedSizesToFit(mw, _colWeights, _colWidths);
                }
            }

            // A single filling row with a bounded height takes all of that height, as a single
            // column does with the width. That row is then not measured here, so placement
            // measures its children.
            if (rowCount == 1 & fillParentHeight && !IsUnconstrained(mh))
            {
                // for a single row, use the height given to us
                _rowHeights[0] = mh;
            }
            else
            {
                // compute row heights

                // firstly, compute the maximum height of the children - according to each row
                int maxHeight = 0;
                // Same scheme as the columns, except that each child is measured against its cell
                // width with spans included. That is why the column widths must already be final.
                int nonUserRowCount = 0;
                for (int i = 0; i < rowCount; i++)
                {
                    int rowHeight = 0;
                    if (isIntrinsicHeight || GetRowHeight(i) == -1f)
                    {
                        for (int j = 0; j < columnCount; j++)
                        {
                            TChild child = _table.Get(i, j);
                            if (child != null && _tableLayoutAdapter.IsVisibleOrRemainsWhenInvisible(child))
                            {
                                int cellWidth = GetColWidthWithAnyColSpans(i, j);
                                Size s = _tableLayoutAdapter.Measure(
                                    child, new Size(cellWidth, UnconstrainedSize.Height));
                                // Kept so that the placement pass reuses this measurement instead
                                // of measuring again.
                                _preferredSizes.Set(i, j, s);
                                rowHeight = System.Math.Max(rowHeight, s.Height);
                            }
                        }

                        maxHeight += rowHeight;
                        nonUserRowCount++;
                    }

                    _rowHeights[i] = rowHeight;
                }

                // Rows are shrunk, given spare space, or scaled to the full height, exactly as the
                // columns are above.
                if (!IsUnconstrained(mh) && maxHeight > mh)
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        if (isIntrinsicHeight || GetRowHeight(i) == -1f)
                        {
                            _rowWeights[i] = _rowHeights[i];
                        }
                        else
                        {
                            _rowWeights[i] = 0f;
                        }
                    }

                    CalcWeightedSizesToFit(mh, _rowWeights, _rowHeights);
                }

                int numUserRowHeights = rowCount - nonUserRowCount;
                if (!isIntrinsicHeight && numUserRowHeights > 0)
                {
                    int spaceLeft = System.Math.Max(0, mh - maxHeight);
                    if (spaceLeft > 0)
                    {
                        for (int i = 0; i < rowCount; i++)
                        {
                            float rowSize = GetRowHeight(i);
                            if (rowSize == -2f)
                            {
                                _rowWeights[i] = 1f;
                            }
                            else if (rowSize == -1f)
                            {
                                _rowWeights[i] = 0f;
                            }
                            else
                            {
                                _rowWeights[i] = rowSize;
                            }
                        }

                        CalcWeightedSizesToFit(spaceLeft, _rowWeights, _rowHeights);
                    }
                }
                else if (fillParentHeight && !IsUnconstrained(mh))
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        _rowWeights[i] = _rowHeights[i];
                    }

                    CalcWeightedSizesToFit(mh, _rowWeights, _rowHeights);
                }
            }

            //
            // Layout children
            //

            int x = rect.X;
            int y = rect.Y;
            int maxRight = 0;
            int maxBottom = 0;
            // Cells are placed row by row: x restarts at the left edge for each row, and y moves
            // down by that row's height.
            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < columnCount; col++)
                {
                    TChild child = _table.Get(row, col);
                    // Hidden children that do not keep their space are skipped, but their column
                    // still advances x.
                    if (child == null || _tableLayoutAdapter.IsVisibleOrRemainsWhenInvisible(child))
                    {
                        if (child != null)
                        {
                            int cellWidth = _colWidths[col];
                            int cellHeight = _rowHeights[row];
                            XContentAlignment alignment = _cellAlignments.Get(row, col);
                            if (alignment == XContentAlignment.Default)
                            {
                                alignment = DefaultCellAlignment;
                            }

                            bool isStretching = alignment == XContentAlignment.Fill;
                            int colSpan = _colSpans.Get(row, col);
                            // A negative span counts back from the last column. In 5 columns, span
                            // -1 at column 1 gives 5 - 1 + 1 - 1 = 4, covering columns 1 to 4.
                            if (colSpan < 0)
                            {
                                colSpan = columnCount + colSpan + 1 - col;
                            }

                            if (colSpan > 1)
                            {
                                // A span reaching past the last column is clipped to the grid;
                                // rows are clipped the same way below.
                                int stop = System.Math.Min(col + colSpan - 1, columnCount - 1);
                                for (int i = col + 1; i <= stop; i++)
                                {
                                    cellWidth += _colWidths[i];
                                }
                            }

                            int rowSpan = _rowSpans.Get(row, col);
                            if (rowSpan < 0)
                            {
                                rowSpan = rowCount + rowSpan + 1 - row;
                            }

                            if (rowSpan > 1)
                            {
                                int stop = System.Math.Min(row + rowSpan - 1, rowCount - 1);
                                for (int i = row + 1; i <= stop; i++)
                                {
                                    cellHeight += _rowHeights[i];
                                }
                            }

                            int childHeight;
                            int childWidth;
                            if (!isStretching)
                            {
                                // Rows with a user height, and the single filling row, were not
                                // measured above. Their cached size is empty, so the child is
                                // measured now against its cell width.
                                System.Drawing.Size childSize = _preferredSizes.Get(row, col);
                                if (childSize.IsEmpty)
                                {
                                    childSize = _tableLayoutAdapter.Measure(
                                        child, new Size(cellWidth, UnconstrainedSize.Height));
                                }

                                // A child that fills its parent takes the whole cell on that axis;
                                // any other child gets its preferred size capped at the cell.
                                if (_tableLayoutAdapter.ChildWidthFillParent(child))
                                {
                                    childWidth = cellWidth;
                                }
                                else
                                {
                                    childWidth = System.Math.Min(childSize.Width, cellWidth);
                                }

                                if (_tableLayoutAdapter.ChildHeightFillParent(child))
                                {
                                    childHeight = cellHeight;
                                }
                                else
                                {
                                    childHeight = System.Math.Min(childSize.Height, cellHeight);
                                }
                            }
                            else
                            {
                                childWidth = cellWidth;
                                childHeight = cellHeight;
                            }

                            // Measuring only computes sizes; children are placed only during a
                            // real layout.
                            if (!measureOnly)
                            {
                                Rectangle bounds = new Rectangle(x, y, childWidth, childHeight);
                                if (!isStretching)
                                {
                                    // The child rectangle is positioned inside the cell according
                                    // to the alignment, while Fill uses the cell rectangle
                                    // unchanged.
                                    bounds = new Rectangle(x, y, cellWidth, cellHeight).AlignContent(bounds, alignment);
                                }

                                _tableLayoutAdapter.Layout(child, bounds);
                            }

                            // Width counts only cells that hold a child, using the column's own
                            // width, so trailing empty columns add nothing; height counts every
                            // row.
                            maxRight = System.Math.Max(maxRight, x + _colWidths[col]);
                        }
                    }

                    x += _colWidths[col];
                    maxBottom = System.Math.Max(maxBottom, y + _rowHeights[row]);
                }

                x = rect.X;
                y = maxBottom;
            }

            // The size is measured from the top-left corner of rect.
            return new Size(maxRight - rect.Left, maxBottom - rect.Top);
        }

        protected int GetColWidthWithAnyColSpans(int r, int c)
        {
            int colSpans = _colSpans.Get(r, c);

            // Spans of 1 or less, including negative ones, return the column's own width. Larger
            // spans sum the spanned columns, clipped at the last column.
            if (colSpans > 1)
            {
                /*
                    0 1 2 3 4 5
                   |4|4|1|1|1|1| 
                   |5|5|2|3|3|3|
                   |5|5|5|5|5|5|

                 */
                int sum = 0;

                for (int i = c; i < c + colSpans && i < _colWidths.Length; i++)
                {
                    sum += _colWidths[i];
                }

                return sum;
            }

            return _colWidths[c];
        }

        /// <summary>
        /// Overwrites each entry that has a non-zero weight with its share of totalSize, and leaves
        /// entries with zero weight as they are.
        /// </summary>
        protected void CalcWeightedSizesToFit(int totalSize, float[] weights, int[] measuredSizes)
        {
            if (measuredSizes.Length == 0)
            {
                return;
            }

            if (!XLog.Assert(weights.Length == measuredSizes.Length && totalSize >= 0,
                "No weights or sizes available in table layout calculation",
                nameof(CalcWeightedSizesToFit)))
            {
                return;
            }

            // either we are fitting to available space, or all widths were 'exact' or 'percentage'
            float totalWeights = weights.Sum();

            // All-zero weights leave the sizes unchanged.
            if (totalWeights == 0f)
            {
                return;
            }

            int remainingSpace = totalSize;
            int lastItem = -1;

            // first pass fits by weights
            for (int i = 0; i < measuredSizes.Length; i++)
            {
                float weight = weights[i];
                if (weight != 0f)
                {
                    // Math.Round rounds halves to even by default, so the shares can be off by one
                    // before the correction below.
                    int val = (int)System.Math.Round((weight / totalWeights) * totalSize);
                    measuredSizes[i] = val;
                    remainingSpace -= val;
                    lastItem = i;
                }
            }

            // Rounding leftovers go to the last weighted entry, so the weighted sizes add up to
            // totalSize unless that entry is clamped at 0. Example: three equal weights in 100
            // give 33 each, and the last becomes 34.
            if (remainingSpace != 0 && lastItem != -1)
            {
                measuredSizes[lastItem] += remainingSpace;
                if (measuredSizes[lastItem] < 0)
                {
                    measuredSizes[lastItem] = 0;
                }
            }
        }

        private void NextFreeCellPosition(ref int r, ref int c)
        {
            int rowCount = RowCount;
            int colCount = ColumnCount;

            for (r = 0; r < rowCount; r++)
            {
                for (c = 0; c < colCount; c++)
                {
                    // A spanning cell is skipped together with the cells it covers, even when the
                    // spanning cell itself is empty.
                    int numCols = _colSpans.Get(r, c);
                    if (numCols > 1)
                    {
                        c += numCols - 1;
                        continue;
                    }

                    TChild child = _table.Get(r, c);
                    if (child == null)
                    {
                        return;
                    }
                }
            }

            // With no free cell, this points at the first cell of a new row.
            r = rowCount;
            c = 0;
        }

        //
        // Fields
        //

        #region Table Fields

        private readonly TContainer _container;
        private XTableLayoutAdapter<TContainer, TChild> _tableLayoutAdapter;

        /// <summary>
        /// Empty cells hold default(TChild).
        /// </summary>
        private XArray<TChild> _table = new XArray<TChild>(0, 0, default(TChild));
        /// <summary>
        /// Default here means the cell uses DefaultCellAlignment.
        /// </summary>
        private XArray<XContentAlignment> _cellAlignments = new XArray<XContentAlignment>(0, 0, XContentAlignment.Default);

        /// <summary>
        /// Children stretch to fill their cells unless an alignment says otherwise.
        /// </summary>
        private XContentAlignment _defaultCellAlignment = XContentAlignment.Fill;

        #endregion Table Fields

        // spans
        private XArray<int> _colSpans = new XArray<int>(0, 0, 0);
        /// <summary>
        /// 0 and 1 both mean no span; only values above 1 or below 0 change the layout.
        /// </summary>
        private XArray<int> _rowSpans = new XArray<int>(0, 0, 0);

        // user table heights/widths
        private float[] _userRowHeights;
        /// <summary>
        /// Holds -1, -2 or a weight for each row and column; ResizeTable keeps the arrays the same
        /// length as the grid.
        /// </summary>
        private float[] _userColumnWidths;

        /// <summary>
        /// Used for a single row or column by GetRowHeight and GetColumnWidth, and by
        /// LayoutChildViews to decide whether an axis fills.
        /// </summary>
        bool _widthFillParent;
        bool _heightFillParent;

        // Working data store

        private int[] _colWidths;
        /// <summary>
        /// Final pixel sizes computed by each layout and read by the placement pass and
        /// GetColWidthWithAnyColSpans.
        /// </summary>
        private int[] _rowHeights;

        private float[] _colWeights;
        /// <summary>
        /// Scratch weights passed to CalcWeightedSizesToFit.
        /// </summary>
        private float[] _rowWeights;

        /// <summary>
        /// Child sizes measured in the row pass, reused when placing children.
        /// </summary>
        private XArray<Size> _preferredSizes = new XArray<Size>(0, 0, default(Size));
    }
}
