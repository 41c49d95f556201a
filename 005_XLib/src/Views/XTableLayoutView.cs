using System.Collections.Generic;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	//
	// A simple class for laying out views in a step-wise fashion in cells.
	//
	public class XTableLayoutView : XLayoutView
	{
		/// <summary>
		/// All cell, span, size and alignment calls below are forwarded to this layout, which owns
		/// the grid state.
		/// </summary>
		private XTableLayout<XLayoutView, XView> TableLayout;

		//
		// constructors
		//
		public XTableLayoutView() : this(null, 0, 0)
		{
		}

		public XTableLayoutView(string name) : this(name, 0, 0)
		{
		}
		
		public XTableLayoutView(int rowCount, int colCount) : this(null, rowCount, colCount)
		{
		}

		public XTableLayoutView(string name, int rowCount, int colCount) : this(name, rowCount, colCount, XContentAlignment.Fill)
		{
		}

		public XTableLayoutView(string name, int rowCount, int colCount, XContentAlignment defaultCellAlignment) : base(name)
		{
			// The shared static adapter is passed in, so every table view uses the same callbacks;
			// this view is the container they receive.
			TableLayout = new XTableLayout<XLayoutView, XView>(this, rowCount, colCount, TableLayoutAdapter);
			DefaultCellAlignment = defaultCellAlignment;
		}

		protected override void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(name);

			// pass fill parent settings on to the table layout
			//
			if (name == nameof(WidthFillParent))
			{
				// The layout keeps its own copy of the fill flags, so it only sees a change made
				// through this property notification.
				TableLayout.WidthFillParent = WidthFillParent;
			}
			else if (name == nameof(HeightFillParent))
			{
				TableLayout.HeightFillParent = HeightFillParent;
			}
		}

		public override XView Add(XView view)
		{
			// Children go through the table layout rather than the base class so that they are
			// placed into cells and tracked there.
			TableLayout.Add(view);

			return view;
		}

		public override void Remove(XView view)
		{
			TableLayout.Remove(view);
		}

		/// <summary>
		/// The same call serves both measuring and arranging; with measureOnly true the layout only
		/// computes the size.
		/// </summary>
		protected override Size LayoutChildViews(Rectangle rect, bool measureOnly)
		{
			// layout the children
			//
			return TableLayout.Layout(rect, measureOnly);
		}

		public override void Clear()
		{
			TableLayout.Clear();
		}

		//
		// properties
		//
		public int RowCount
		{
			get
			{
				return TableLayout.RowCount;
			}
			set
			{
				// Changing the row or column count is handled by the layout, which decides what
				// happens to views in cells outside the new range.
				TableLayout.RowCount = value;
			}
		}

		public int ColumnCount
		{
			get
			{
				return TableLayout.ColumnCount;
			}
			set
			{
				TableLayout.ColumnCount = value;
			}
		}

		//
		// This is the same as the singular Alignment property, but automatically defaults
		// to this alignment value
		//
		public XContentAlignment DefaultCellAlignment
		{
			get
			{
				return TableLayout.DefaultCellAlignment;
			}
			set
			{
				// Cells whose alignment is XContentAlignment.Default fall back to this value, as
				// RequiresLayoutParents also does.
				TableLayout.DefaultCellAlignment = value;
			}
		}

		public XView GetCellView(int row, int col)
		{
			return TableLayout.GetCellView(row, col);
		}

		public void SetCellView(int row, int col, XView view)
		{
			TableLayout.SetCellView(row, col, view);
		}

		public void SetCellView(int row, int col, XView view, XContentAlignment alignment)
		{
			TableLayout.SetCellView(row, col, view, alignment);
		}

		public int GetColumnOfChild(XView child)
		{
			return TableLayout.GetColumnOfChild(child);
		}

		//
		// Sets the alingment for the specified cell.
		//
		public void SetCellAlignment(int row, int col, XContentAlignment alignment)
		{
			TableLayout.SetCellAlignment(row, col, alignment);
		}

		//
		// Sets the alingment for the cell containing this view. Useful for configuring the alignment
		// of a view that did not have a custom alignment but fills the parent's width/height.
		//
		public void SetCellAlignment(XView view, XContentAlignment alignment)
		{
			TableLayout.SetCellAlignment(view, alignment);
		}

		public XContentAlignment GetCellAlignment(XView view)
		{
			return TableLayout.GetCellAlignment(view);
		}

		public void SetRowSpan(int row, int col, int numRowsToSpan)
		{
			TableLayout.SetRowSpan(row, col, numRowsToSpan);
		}

		public void SetColSpan(int row, int col, int numColsToSpan)
		{
			TableLayout.SetColSpan(row, col, numColsToSpan);
		}

		//
		// Sets the column span for the cell containing the specified view.
		//
		public void SetColSpan(XView view, int numColsToSpan)
		{
			TableLayout.SetColSpan(view, numColsToSpan);
		}

		//
		// row height/col width
		//
		public float GetRowHeight(int row)
		{
			return TableLayout.GetRowHeight(row);
		}

		public void SetRowHeight(int row, float height)
		{
			// A height of -1 is treated elsewhere in this view as not fixed, meaning the row is
			// sized by its content.
			TableLayout.SetRowHeight(row, height);
		}

		public void SetAllRowHeights(float height)
		{
			TableLayout.SetAllRowHeights(height);
		}

		public void SetRowHeights(params float[] heights)
		{
			TableLayout.SetRowHeights(heights);
		}

		public float GetColumnWidth(int c)
		{
			return TableLayout.GetColumnWidth(c);
		}

		public void SetColumnWidth(int c, float width)
		{
			TableLayout.SetColumnWidth(c, width);
		}

		public void SetAllColumnWidths(float width)
		{
			TableLayout.SetAllColumnWidths(width);
		}

		public void SetColumnWidths(params float[] widths)
		{
			// Widths are given per column in order, for example SetColumnWidths(-2f, -1f) for two
			// columns.
			TableLayout.SetColumnWidths(widths);
		}

		protected override void RequiresLayoutParents(XView requiresLayout = null)
		{
			// if we are filling the cells and we know fixed cell sizes, we can avoid requires layout calls to other
			// table layouts, such as sibling cells. Doing so requires a bit more information here.
			//
			bool requiresLayoutParent = true;

			// A layout request from a child can stop here only when both its row height and column
			// width are fixed, not -1, and the child fills its cell. Either the child fills its
			// parent, or the cell alignment, with Default resolved to DefaultCellAlignment, is
			// Fill. Then the child's size cannot change the table, so parents and sibling cells
			// are not laid out again. While layout is suspended, or with no child given, the
			// request always goes up.
			if (!LayoutSuspended && requiresLayout != null && XLog.Assert(Contains(requiresLayout), nameof(RequiresLayoutParents), nameof(RequiresLayoutParents)))
			{
				// The position is returned with X as the column and Y as the row.
				var position = TableLayout.GetViewPosition(requiresLayout);
				int row = position.Y, col = position.X;
				if (GetRowHeight(row) != -1f &&
					GetColumnWidth(col) != -1f)
				{
					if (requiresLayout.FillParent)
					{
						requiresLayoutParent = false;
					}
					else
					{
						var alignment = TableLayout.GetCellAlignment(row, col);
						// Default means the cell has no alignment of its own, so the table-wide
						// default decides.
						if (alignment == XContentAlignment.Default)
						{
							alignment = DefaultCellAlignment;
						}

						if (alignment == XContentAlignment.Fill)
						{
							requiresLayoutParent = false;
						}
					}
				}
			}

			if (!requiresLayoutParent)
			{
				return;
			}

			base.RequiresLayoutParents(requiresLayout);
		}

		/// <summary>
		/// Shared by every XTableLayoutView instance; replacing it affects only tables built after
		/// the change.
		/// </summary>
		public static XTableLayoutAdapter<XLayoutView, XView> TableLayoutAdapter = new XTableLayoutAdapter<XLayoutView, XView>()
		{
			OnAttach = (XTableLayout<XLayoutView, XView> tableLayout, XLayoutView container) =>
			{
			},

			Measure = (XView view, Size constraints) =>
			{
				return view.GetPreferredSize(constraints);
			},

			Layout = (XView view, Rectangle rect) =>
			{
				view.ViewRect = rect;
			},

			RequiresLayout = (XLayoutView parent) =>
			{
				parent.RequiresLayout();
			},

			SuspendLayout = (XLayoutView parent) =>
			{
				parent.SuspendLayout(null);
			},

			ResumeLayout = (XLayoutView parent) =>
			{
				parent.ResumeLayout(null);
			},

			IsVisibleOrRemainsWhenInvisible = (XView view) =>
			{
				// Invisible children still take up space unless they are marked
				// GoneWhenNotVisible.
				return (view.Visible || !view.GoneWhenNotVisible);
			},

			Parent = (XView child) =>
			{
				return child.Parent as XLayoutView;
			},

			AddChild = (XLayoutView parent, XView child) =>
			{
				parent.ChildViews.Add(child);
			},

			RemoveChild = (XLayoutView parent, XView child) =>
			{
				parent.ChildViews.Remove(child);
			},

			Children = (XLayoutView parent) =>
			{
				// A copy is returned so the layout can add or remove children while iterating.
				return new List<XView>(parent.ChildViews);
			},

			ChildWidthFillParent = (XView child) =>
			{
				return child.WidthFillParent;
			},

			ChildHeightFillParent = (XView child) =>
			{
				return child.HeightFillParent;
			},

			ForceFillParent = (XLayoutView container) =>
			{
				// force children to fill parent when the container sits in a parent table layout cell whose
				// alignment is fill.
				//
				return ((container.Parent is XTableLayoutView) && ((XTableLayoutView)container.Parent).GetCellAlignment(container) == XContentAlignment.Fill);
			}
		};
	}
}
