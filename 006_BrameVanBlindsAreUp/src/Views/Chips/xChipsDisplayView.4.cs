/*
 * Shows one chip image for each chip in the assigned list whose ShowChip flag is set, and sizes
 * and places those images itself. Setting ChipList moves the event subscriptions to the new list
 * and rebuilds the children. UpdateChipDisplay reruns on any collection change or ShowChip change,
 * moving to the UI thread first. LayoutContent picks a near-square grid, or a single row or
 * column, and centres it.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;
using XLib.Views;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipsDisplayView : XLinearLayoutView
	{
		public
		XChipsDisplayView( )
		{
			// The handlers are stored once so the same delegates are used to subscribe and
			// unsubscribe.
			_chipListChangedEventHandler = _chipList_CollectionChanged;
			_chipPropertyChangedEventHandler = _chipList_ChipChanged;

			_defaultChipSize = XFont.DefaultFont.Height;
			// Chips are capped at 3.5 times the default font height, e.g. 56 pixels for a 16-pixel
			// font.
			_maxChipSize = (int) ( XFont.DefaultFont.Height * 3.5f );
			SuspendLayout( );
			{
				VerticalScrolling = false;
				Orientation = XOrientation.Horizontal;
				WrapContents = true;
				Padding = new XThickness( 0, 6 );
			}
			ResumeLayout( );
		}

		public XChipList
		ChipList
		{
			set
			{
				if( _chipList != null )
				{
					_chipList.CollectionChanged -= _chipListChangedEventHandler;
					_chipList.ChipChanged -= _chipPropertyChangedEventHandler;
				}

				_chipList = value;

				if( _chipList != null )
				{
					_chipList.CollectionChanged += _chipListChangedEventHandler;
					_chipList.ChipChanged += _chipPropertyChangedEventHandler;
				}

				UpdateChipDisplay();
			}
		}

		private bool
		SingleLineLayout
		{
			get
			{
				return _singleLineLayout;
			}
		}

		private bool
		SquareLayout
		{
			get
			{
				return !SingleLineLayout;
			}
		}

		protected override Size
		LayoutContent( Rectangle availableContentRect, bool measureOnly )
		{
			int availWidth = availableContentRect.Width;
			int availHeight = availableContentRect.Height;

			int chipCount = ChildViews.Count;

			if( availWidth <= 0
				|| availHeight <= 0
				|| chipCount == 0 )
				return Size.Empty;

			// If we are unconstrained in both dimensions, go with children's
			// preferred sizes
			if( XObject.IsUnconstrained( availWidth )
				&& XObject.IsUnconstrained( availHeight ) )
			{
				availWidth = chipCount * _defaultChipSize;
				availHeight = _defaultChipSize;
			}
			else if( XObject.IsUnconstrained( availHeight ) )
			{
				// With only the height open, each chip may be as tall as the full width, e.g. 4
				// chips at width 100 give a height of 400.
				availHeight = availWidth * chipCount;
			}
			else if( XObject.IsUnconstrained( availWidth ) )
			{
				availWidth = availHeight * chipCount;
			}

			int columns;
			int rows;
			int rowSize;
			int colSize;
			int chipSize;
			Size canvasSize;

			if( SquareLayout )
			{
				// Adding just under 0.5 before rounding makes the second dimension round up in
				// most cases, e.g. 7 chips in 3 columns: 7/3 + 0.499 = 2.832, giving 3 rows.
				double deltaPref = 0.5 - 0.001; // Compensate for rounding

				if( availWidth > availHeight )
				{
					// Rows come from the square root of the count scaled by the aspect ratio, e.g.
					// 6 chips in 300x100 give round(sqrt(6*100/300)) = round(1.41) = 1 row, then 6
					// columns.
					rows = (int) Math.Round( Math.Sqrt(
						(double) chipCount * availHeight / availWidth ) );
					if( rows == 0 ) rows = 1;

					columns = (int) Math.Round(
						chipCount / (double) rows + deltaPref );
					if( columns == 0 ) columns = 1;
				}
				else
				{
					columns = (int) Math.Round( Math.Sqrt(
						(double) chipCount * availWidth / availHeight ) );
					if( columns == 0 ) columns = 1;

					rows = (int) Math.Round(
						chipCount / (double) columns + deltaPref );
					if( rows == 0 ) rows = 1;
				}

				// A single row or column must hold every chip, overriding the rounded figure.
				if( rows == 1 )
				{
					columns = chipCount;
				}
				else if( columns == 1 )
				{
					rows = chipCount;
				}

				// If the grid still has fewer cells than chips, one more row is added.
				if( !XLog.Assert( chipCount <= columns * rows ) )
				{
					rows++; // Overflow
				}

				colSize = availWidth / columns;
				rowSize = availHeight / rows;
				// The chip size is the smaller cell side, capped at the maximum, so chips stay
				// square; e.g. 300x100 with 6 columns gives min(50, 100) = 50.
				chipSize = Math.Min( _maxChipSize, Math.Min( colSize, rowSize ) );
				canvasSize = new Size( columns * chipSize, rows * chipSize );
			}
			else // !SquareLayout
			{
				if( availWidth > availHeight )
				{
					columns = chipCount;
					rows = 1;
				}
				else
				{
					columns = 1;
					rows = chipCount;
				}

				colSize = availWidth / columns;
				rowSize = availHeight / rows;
				chipSize = Math.Min( _maxChipSize, Math.Min( colSize, rowSize ) );
				canvasSize = new Size( columns * chipSize, rows * chipSize );
			}

			if( !measureOnly )
			{
				// The grid is centred in the original content rectangle, not in the widened sizes
				// used for unconstrained dimensions.
				var canvasRect = XUtils.CenterRectangle(
					availableContentRect, canvasSize );
				var chipRect = new Rectangle( 0, 0, chipSize, chipSize );

				for( int chipIndex = 0, row = 0; row < rows
					&& chipIndex < chipCount
					; row++ )
				{
					int fillXOffset = 0;

					// If this is the last row, it might not be filled,
					// so center it if that is the case.
					// 
					if( row > 0
						&& row == ( rows - 1 )
						&& chipIndex > chipCount - columns )
					{
						// The last row is partial when chipIndex > chipCount - columns. For
						// example, 7 chips in a 3x3 grid reach row 2 at index 6, so the single
						// chip there is shifted by (3*size - size)/2, one chip width.
						int rowFillWidth = ( chipCount - chipIndex ) * chipSize;
						fillXOffset = ( canvasRect.Width - rowFillWidth ) / 2;
					}

					for( int column = 0; column < columns
						&& chipIndex < chipCount
						; chipIndex++, column++ )
					{
						chipRect.Location =
							new Point(
								canvasRect.X + column * chipSize + fillXOffset,
								canvasRect.Y + row * chipSize );

						ChildViewAt( chipIndex ).ViewRect = chipRect;
					}
				}
			}

			return canvasSize;
		}

		private void
		_chipList_CollectionChanged( object sender,
									NotifyCollectionChangedEventArgs e )
		{
			UpdateChipDisplay();
		}

		private void
		_chipList_ChipChanged( object sender, XChipEventArgs e )
		{
			if( e.PropertyName == XChip.ShowChipProperty.Name )
			{
				UpdateChipDisplay();
			}
		}

		private void
		UpdateChipDisplay()
		{
			// Child views are changed only on the UI thread, so a call from another thread reposts
			// this method and returns.
			if( !OnUIThread )
			{
				PostToUIThread( UpdateChipDisplay );
				return;
			}

			SuspendLayout();
			// Children are rebuilt from scratch on every change, skipping hidden chips.
			ChildViews.Clear();

			if( _chipList != null )
			{
				foreach( var chip in _chipList )
				{
					// Skip chips not set to be seen
					if( !chip.ShowChip )
						continue;

					var chipImage = new XChipImage( chip );
					// The initial size follows the font height; LayoutContent later sets each
					// image's rectangle.
					chipImage.ChipSize = Font.Height;
					chipImage.MarginsAll = 3;
					Add( chipImage );
				}
			}
			ResumeLayout();
		}
	}
}
