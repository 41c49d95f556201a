using System;
using System.Drawing;

namespace XLib.Views
{
	/// <summary>
	/// A layout view that layouts its child views vertically or horizontally.
	/// </summary>
	public class XLinearLayoutView : XLayoutView
	{
		public XLinearLayoutView() { }
		public XLinearLayoutView(string name) : base(name) { }
		public XLinearLayoutView(XOrientation orientation) { _orientation = orientation; }

		public XOrientation Orientation { get { return _orientation; } set { if (_orientation != value) { _orientation = value; RequiresLayout(); } } }
		public bool WrapContents { get { return _wrapContents; } set { if (_wrapContents != value) { _wrapContents = value; RequiresLayout(); } } }
		public XContentAlignment ContentAlignment { get { return _contentAlignment; } set { if (_contentAlignment != value) { _contentAlignment = value; RequiresLayout(); } } }


		protected override Size LayoutChildViews(Rectangle maxRect, bool calcPreferredSizeOnly)
		{
			int maxWidth = maxRect.Width;
			int maxHeight = maxRect.Height;

			// check if we have vertical or horizontal layout
			bool vertical = Orientation == XOrientation.Vertical;
			bool horizontal = !vertical;
			if (VerticalScrolling)
			{
				// Scrolling removes the height limit here too, as in LayoutContent.
				maxHeight = UnconstrainedSize.Height;
			}

			int x0 = maxRect.X;
			int y0 = maxRect.Y;
			int x1 = x0 + maxRect.Width;
			int y1 = y0 + maxHeight;

			var lastRect = new Rectangle(x0, y0, 0, 0);
			int maxBoundsRight = 0;
			int maxBoundsBottom = 0;

			int maxChildWidth = 0;              // contains the max child width
			int maxChildHeight = 0;				// contains the max height of child views

			foreach (var child in ChildViews)
			{
				if (child.NativeView == null)
				{
					continue;
				}
				// A hidden child takes up space unless it is marked GoneWhenNotVisible.
				if (!child.Visible && child.GoneWhenNotVisible) continue;

				var childMaxSize = new Size();
				if (vertical)
				{
					// In a vertical layout only a HeightFillParent child is limited to the
					// remaining height; all other children measure unbounded.
					int childMaxHeight = XObject.IsUnconstrained(maxHeight) || !child.HeightFillParent ? UnconstrainedSize.Height : System.Math.Max(0, y1 - lastRect.Bottom);
					childMaxSize = new Size(maxWidth, childMaxHeight);
				}
				else
				{
					int childMaxWidth = XObject.IsUnconstrained(maxWidth) ? UnconstrainedSize.Width : System.Math.Max(0, x1 - lastRect.Right);
					// When wrapping, a child is measured against the full row width because it may
					// move to a new row; otherwise it gets only the space left to the right.
					childMaxSize = new Size(WrapContents ? maxWidth : childMaxWidth, maxHeight);
				}

				var childPrefSize = child.GetPreferredSize(childMaxSize);
				int childWidth = childPrefSize.Width;
				int childHeight = childPrefSize.Height;

				if (horizontal && !WrapContents) 
				{
					// Without wrapping, a child that has no space left gets a size of zero instead
					// of overflowing.
					if (childMaxSize.Width == 0 || childMaxSize.Height == 0)
					{
						childWidth = 0;
						childHeight = 0;
					}
				}

				// clip overall max width to layout x1
				if (lastRect.X + childWidth > x1)
				{
					childWidth = x1 - lastRect.X;
				}

				// clip overall max height to layout y1
				if (lastRect.Y + childHeight > y1)
				{
					childHeight = y1 - lastRect.Y;
				}

				maxChildWidth = Math.Max(maxChildWidth, childWidth);
				maxChildHeight = Math.Max(maxChildHeight, childHeight);

				if (vertical)
				{
					// check max width
					if (!XObject.IsUnconstrained(maxWidth)) 
					{
						// WidthFillParent stretches only in a real layout pass, so measuring still
						// gives the natural width.
						if (child.WidthFillParent && !calcPreferredSizeOnly) // only fill the parent width in sizing step, not in recording step
						{
							childWidth = maxWidth;
						}
						else 
						{
							childWidth = System.Math.Min(childWidth, maxWidth);
						}
					}

					// grow the max height of child if HeightFillParent is set
					if (!XObject.IsUnconstrained(maxHeight) && child.HeightFillParent)
					{
						childHeight = childMaxSize.Height;
					} 
				}
				else 
				{
					// check max width
					if (!XObject.IsUnconstrained(maxWidth) && child.WidthFillParent) 
					{
						childWidth = childMaxSize.Width;
					}

					// check max height
					if (!XObject.IsUnconstrained(maxHeight) && child.HeightFillParent) 
					{
						childHeight = maxHeight;
					} 
				}

				if (horizontal && WrapContents)
				{
					// check for wraparound at the right
					if ((x0 + childWidth) > (maxRect.Right))
					{
						x0 = maxRect.X;
						y0 = maxBoundsBottom;	

						childMaxSize = new Size(maxWidth, UnconstrainedSize.Height);
						childPrefSize = child.GetPreferredSize(childMaxSize);
						if (child.WidthFillParent && !XObject.IsUnconstrained(maxWidth)) 
						{
							childWidth = maxWidth;
						}
						else 
						{
							childWidth = childPrefSize.Width;
						}

						childHeight = childPrefSize.Height;
						if (lastRect.Y + childHeight > y1) 
						{
							childHeight = y1 - lastRect.Y;
						}

						// The new row starts its height tracking from this child.
						maxChildHeight = childHeight;
					}
				}
				lastRect = new Rectangle(x0, y0, childWidth, childHeight);

				// force center / right align if enabled
				if (vertical)
				{
					if (!XObject.IsUnconstrained(maxWidth))
					{
						if (ContentAlignment == XContentAlignment.MiddleCenter || ContentAlignment == XContentAlignment.MiddleRight) 
						{
							// Center and right alignment are done by placing the child rect inside
							// a full-width row rect.
							lastRect = new Rectangle(x0, y0, maxWidth, childHeight).AlignContent(lastRect, ContentAlignment);
						}
					}
				}

				// set child rect if not measuring
				if (!calcPreferredSizeOnly)
				{
					child.ViewRect = lastRect;
				}

				// prepare start point of next child
				if (vertical)
				{
					y0 += childHeight;
				}
				else
				{
					x0 += childWidth;
				}

				// calc bounds rect
				maxBoundsRight = System.Math.Max(maxBoundsRight, lastRect.Right);
				maxBoundsBottom = System.Math.Max(maxBoundsBottom, lastRect.Bottom);
			}

			// apply max. child width if not all space has been consumed (in case there's a parent constraint)
			if (vertical && maxChildWidth>0 && maxChildWidth < maxBoundsRight && Parent != null)
			{
				maxBoundsRight = maxChildWidth;
			}
			return new Size(maxBoundsRight, maxBoundsBottom);
		}


		XOrientation _orientation = XOrientation.Vertical;
		bool _wrapContents = true;
		XContentAlignment _contentAlignment = XContentAlignment.TopLeft;
	}
}
