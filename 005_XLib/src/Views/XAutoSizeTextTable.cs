/*
 * Lays out a grid of text cells in an XTableLayoutView so that every cell shares one font size:
 * the largest size at which each cell's text fits its column width and an equal share of the
 * height. SetTableSize sets the row and column counts. Cell views are created on demand by
 * GetCellTextView. Setters call RequiresLayout, and LayoutChildViews then computes the shared
 * size, applies it to each cell (times that cell's optional FontScale) and aligns the table inside
 * the content rectangle.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace XLib.Views
{
	/// <summary>
	/// Defines a grid of text, where cell text size is synchronized.
	/// This uses A XTable to structure cell layout layout.
	/// </summary>
	public class XAutoSizeTextTable : XLayoutView
	{
		/// <summary>
		/// Mirrors the text passed to SetCellText and is resized with the table; layout reads text
		/// from the cell views, not from this array.
		/// </summary>
		XArray<String> _strings;
		XTableLayoutView _table;
		float _maxFontSize;
		XContentAlignment _tableAlignment = XContentAlignment.MiddleCenter;

		public XAutoSizeTextTable () : this ("")
		{
		}

		public XAutoSizeTextTable (String name) : base (name)
		{
			SuspendLayout ();

			FillParent = true;

			_strings = new XArray<string> (0, 0, "");

			_table = new XTableLayoutView ();
			_table.WidthFillParent = true;
			this.Add (_table);

			// The default cap is twice the default font size; the shared size computed in layout
			// starts here and only shrinks.
			_maxFontSize = XLib.Drawing.XFont.DefaultFont.Size * 2;

			ResumeLayout();
		}

		public float MaxFontSize {
			get { return _maxFontSize; }
			set {
				_maxFontSize = value;
				RequiresLayout ();
			} 
		}

		public XContentAlignment TableAlignment {
			get { return _tableAlignment; }
			set { 
				_tableAlignment = value;
				RequiresLayout ();
			}
		}

		public XContentAlignment DefaultCellAlignment {
			get { return _table.DefaultCellAlignment; }
			set { _table.DefaultCellAlignment = value; }
		}

		public int RowCount
		{
			get { return _table.RowCount; }
		}

		public int ColumnCount
		{
			get { return _table.ColumnCount; }
		}

		protected override Size LayoutChildViews(Rectangle contentRect, bool onlyMeasure)
		{
			// An empty grid measures as Size.Empty and leaves the cell views untouched.
			if (_table.RowCount == 0 || _table.ColumnCount == 0) return Size.Empty;

			// Calculate common max font size that fits all cells
			Size result = contentRect.Size;
			// Each row gets an equal integer share of the height, e.g. 100 pixels over 3 rows
			// gives 33.
			int rowHeight = contentRect.Height / _table.RowCount;
			float minFontSize = 1f;
			float maxFontSize = _maxFontSize;
			float tableWidthWeight = 0;


			// Column weights are summed so each column's width is proportional to its weight.
			for (int i = 0; i < _table.ColumnCount; i++) {
				tableWidthWeight += TableColumnWeight (i);
			}


			// Determine max scale in all columns
			foreach (var cellView in _table.ChildViews) {
				var colWeight = TableColumnWeight (_table.GetColumnOfChild (cellView));
				// With weights 1, 1 and 2 across 400 pixels, the columns get 100, 100 and 200.
				int colWidth = (int)((float)contentRect.Width * colWeight / tableWidthWeight);

				var strText = cellView.Text;
				var strScale = cellView.FloatProperty("FontScale", 1f);
				// The fit is done in a box enlarged by 1/FontScale and the result is multiplied
				// back by FontScale; with scale 0.5, a 100×33 cell is fitted as 200×66.
				int scaledWidth = (int)((float)colWidth / strScale);
				int scaledRowHeight = (int)((float)rowHeight / strScale);
				var minSiz = XLib.Drawing.XFont.FontSizeToFit (strText, scaledWidth, scaledRowHeight, cellView.Font, minFontSize, _maxFontSize) * strScale;
				// The smallest fitting size over all cells becomes the shared size, so the most
				// crowded cell sets it for the whole grid.
				if (minSiz < maxFontSize) {
					maxFontSize = minSiz;
				}
			}

			// Calculate scaled (but not padded) font size

			var font = new XLib.Drawing.XFont () { Size = maxFontSize };
			// The height is one font line per row, not the content height; the width stays the
			// content width.
			result.Height = font.Height * _table.RowCount;

			// Position child cells
			if (!onlyMeasure) {

				foreach (var cellView in _table.ChildViews) {
					var strScale = cellView.FloatProperty("FontScale", 1f);
					var fontSiz = maxFontSize * strScale;
					// Each cell gets the shared size times its own FontScale, which defaults to 1.
					cellView.Font.Size = fontSiz;
				}
				{ 
					// 	Update Rect
					var gridRect = ExtensionMethods.AlignContent(contentRect, new Rectangle(0, 0, result.Width, result.Height), _tableAlignment);
					// The table is given the measured size, positioned within contentRect by
					// _tableAlignment.
					_table.ViewRect = gridRect;
				}
			}

			return result;
		}

		float TableColumnWeight (int colIndex)
		{
			float result = _table.GetColumnWidth (colIndex);
			// A negative width from the table is treated as the default weight of 1.
			if (result < 0) result = 1f;
			return result;
		}

		public XCollection<XView> CellViews {
			get { return _table.ChildViews; }
		}

		public void SetTableSize (int rows, int columns)
		{
			_strings.ResizeTo (rows, columns);
			_table.RowCount = rows;
			_table.ColumnCount = columns;
			RequiresLayout ();
		}

		public void SetCellText (int row, int col, string text, bool bold = false)
		{
			_strings.Set (row, col, text);
			var view = GetCellTextView (row, col);
			view.Text = text;
			view.BoldFont = bold;
			RequiresLayout ();
		}

		public void SetCellText (int row, int col, string text, XContentAlignment alignment, bool bold = false)
		{
			_strings.Set (row, col, text);
			var view = GetCellTextView (row, col);
			view.Text = text;
			view.BoldFont = bold;
			_table.SetCellAlignment (row, col, alignment);
			RequiresLayout ();
		}

		public void SetCellFontScale(int row, int col, float fontScale)
		{
			// Scales above 1 fail the assert and leave the cell unchanged; this setter does not
			// call RequiresLayout.
			if (!XLog.Assert(fontScale <= 1, "fontScale <= 1", "SetCellFontScale")) return;

			var cell = this.GetCellTextView(row, col);
			cell["FontScale"] = fontScale;
		}

		/// <summary>
		/// Method to override cell alignment
		/// </summary>
		/// <param name="row">Cell row.</param>
		/// <param name="col">Cell col.</param>
		/// <param name="alignment">Alignment.</param>
		public void SetCellAlignment (int row, int col, XContentAlignment alignment)
		{
			_table.SetCellAlignment (row, col, alignment);
		}

		/// <summary>
		/// Control width of the named col relative to other columns
		/// Default 1f
		/// </summary>
		/// <param name="colIndex"></param>
		/// <param name="floatWidth"></param>
		public void SetColumnWeight (int colIndex, float floatWidth)
		{
			// The weight is stored as the table's column width and read back by TableColumnWeight.
			_table.SetColumnWidth (colIndex, floatWidth);
		}





		public XView GetCellTextView (int row, int col)
		{
			var existing = _table.GetCellView (row, col);

			if (existing == null) {
				// New cells are XDrawTextView instances that take this view's ForeColor at
				// creation.
				existing = new XDrawTextView ();
				existing.ForeColor = this.ForeColor;
				_table.SetCellView (row, col, existing);
			}
				

			return existing;
		}
	}
}
