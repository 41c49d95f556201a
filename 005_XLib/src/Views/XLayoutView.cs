/*
 * Abstract base for layout views that lazily creates its platform layout view and leaves placing
 * children to subclasses through LayoutChildViews. LayoutContent wraps that call: it zeroes the
 * origin, reserves vertical scroll bar width, applies minimum content sizes, and brackets a real
 * layout (not a measurement) with OnLayoutBegin and OnLayoutEnd. Scrolling properties pass
 * straight through to the native layout view. Instance state is saved and restored recursively for
 * children with a name that doesn't start with "#".
 */
using System.Drawing;
using XLib.Native.Views;

namespace XLib.Views
{
	public abstract class XLayoutView : XView
	{
		public XLayoutView() { }
		public XLayoutView(string name) : base(name) { }

		public bool IsTrueNativeLayout { get; protected set; }

		#region Layout Properties /////////////////////////////////////

		public override bool CanCancelUIEvent
		{
			get { return true; }	// layout views must always support the Cancel event
		}

		public override void Clear() 
		{
			base.Clear();
			if (VerticalScrolling)
			{
				VerticalScrollPosition = 0;
			}
		}
		#endregion ////////////////////////////////////////////////


		#region Native View Stuff /////////////////////////////////////

		public override INativeView NativeView
		{
			get
			{
				if (_nativeLayoutView == null)
				{
                    _nativeLayoutView = XPlatform.NativeViews.CreateLayoutView(this);
				}
				return _nativeLayoutView;
			}
		}

		public INativeLayoutView NativeLayoutView { get { return (INativeLayoutView) NativeView; } }

		protected override Size LayoutContent(Rectangle maxRect, bool calcPreferredSizeOnly)
		{
			// Begin and end notifications go to the native view only for a real layout, not when
			// just measuring the preferred size.
			if (!calcPreferredSizeOnly)
			{
				NativeLayoutView.OnLayoutBegin();
			}

			// calc sizes of child views without any scrolling involved
			bool verticalScrolling = VerticalScrolling;
			// Children are laid out in the layout's own coordinates, so the origin is reset to 0,0
			// while width and height are kept.
			var childViewRect = maxRect;
            childViewRect.X = 0;
            childViewRect.Y = 0;
			if (verticalScrolling)
			{
				// Uses the scroll bar width cached from the previous pass and lets height grow
				// unconstrained so the content can be scrolled.
				childViewRect.Width -= _scrollBarSizes.Width;
				childViewRect.Height = UnconstrainedSize.Height;
			}
			// Paired with ResumeLayoutInternal below; both child layout passes run between them.
			SuspendLayoutInternal();
			var size = LayoutChildViews(childViewRect, calcPreferredSizeOnly);
			if (size.Width < MinimumContentWidth)
			{
				size.Width = MinimumContentWidth;
			}
			if (size.Height < MinimumContentHeight)
			{
				size.Height = MinimumContentHeight;
			}
			if (verticalScrolling) 
			{
				// verify the size of the scoll bar. Most platforms have an overlay scroll bar that doesn't need any size, but some (WPF on Windows) reserve horizontal space).
				var scrollBarSizes = NativeLayoutView.GetScrollBarSizes(new Rectangle(0, 0, size.Width, size.Height));
				// When the platform reports a different bar width than cached, the cache is
				// updated and children are laid out again, e.g. a max width of 300 with a new bar
				// width of 17 relays them at 283.
				if (scrollBarSizes.Width != _scrollBarSizes.Width)
				{
					_scrollBarSizes = scrollBarSizes;
					childViewRect.Width = maxRect.Width - _scrollBarSizes.Width;
					size = LayoutChildViews(childViewRect, calcPreferredSizeOnly);
				}

				// With a zero-width overlay bar, the preferred width still gains the width a bar
				// would need for unconstrained content.
				if (_scrollBarSizes.Width == 0)
				{
					// recalc as if the vert. scroll bar would not be needed, just to see how wide the scroll bar would have to be for this node content.
					scrollBarSizes = NativeLayoutView.GetScrollBarSizes(new Rectangle(0, 0, UnconstrainedSize.Width, UnconstrainedSize.Height));
					size.Width += scrollBarSizes.Width;
				}
				else
				{
					size.Width += _scrollBarSizes.Width;
				}
			}
			ResumeLayoutInternal();

			if (!calcPreferredSizeOnly)
			{
				NativeLayoutView.OnLayoutEnd();
				// After content shrinks, keeps the scroll position within the new maximum.
				if (VerticalScrolling && VerticalScrollPosition > MaxVerticalScrollPosition) VerticalScrollPosition = MaxVerticalScrollPosition;
			}
			return size;
		}
		#endregion ////////////////////////////////////////////////


		#region Scrolling ///////////////////////////////////////////////

		public bool VerticalScrolling
		{
			get { return NativeLayoutView.VerticalScrolling; }
			set { NativeLayoutView.VerticalScrolling = value; }
		}

		/// <summary>
		/// The current vertical scroll position from 0 to the <see cref="MaxVerticalScrollPosition"/>.
		/// </summary>
		public int VerticalScrollPosition
		{
			get { return NativeLayoutView.VerticalScrollPosition; }
			set { NativeLayoutView.VerticalScrollPosition = value; }
		}

		public int MaxVerticalScrollPosition { get { return NativeLayoutView.MaxVerticalScrollPosition; } }

		/// <summary>
		/// Scrolls to a position that makes a direct child view fully visible if possible.
		/// </summary>
		public void ScrollIntoViewVertical(XView childView)
		{
			if (!XLog.AssertArgumentNotNull(childView, nameof(childView))) return;
			if (!XLog.AssertArgumentNotNull(childView.NativeView, "childView.NativeView")) return;
			if (!VerticalScrolling) return;

			var layoutRect = NativeView.ViewRect;
			var childRect = childView.NativeView.ViewRect;

			int scrollPos = VerticalScrollPosition;
			// Example: viewport height 200, child top 500 and bottom 550, position 100; min is 350
			// so the position becomes 350, below max 500, putting the child's bottom at the
			// viewport's bottom.
			int min = childRect.Bottom - layoutRect.Height;
			if (scrollPos < min) scrollPos = min;
			int max = childRect.Top;
			if (scrollPos > max) scrollPos = max;
			if (scrollPos < 0) scrollPos = 0;
			VerticalScrollPosition = scrollPos;
		}
		#endregion ////////////////////////////////////////////////


		#region Instance State Load / Restore //////////////////////

		public override void SaveInstanceState(ISettings settings, string keyPath)
		{
			base.SaveInstanceState(settings, keyPath);

			// save child view state
			if (SaveChildViewsInstanceState && HasChildViews)
			{
				var childViews = ChildViews.SafeCopy();
				if (childViews.Count > 0)
				{
					foreach (var child in childViews)
					{
						if (!string.IsNullOrEmpty(child.Name) && !child.Name.StartsWith("#"))
						{
							// Each child's state is stored under the parent key path extended by
							// the child's name.
							child.SaveInstanceState(settings, KeyPath(keyPath, child.Name));
						}
					}
				}
			}
		}

		public override void RestoreInstanceState(ISettings settings, string keyPath)
		{
			// restore child view state
			if (HasChildViews)
			{
				foreach (var child in ChildViews.SafeCopy())
				{
					if (!string.IsNullOrEmpty(child.Name) && !child.Name.StartsWith("#"))
					{
						child.RestoreInstanceState(settings, KeyPath(keyPath, child.Name));
					}
				}
			}
			// Restore handles children before this view's own state, the reverse of the save
			// order.
			base.RestoreInstanceState(settings, keyPath);
		}

		/// <summary>
		/// Subclasses set this to false to skip saving child state; only SaveInstanceState reads
		/// it.
		/// </summary>
		protected bool SaveChildViewsInstanceState = true;
		#endregion ////////////////////////////////////////////////


		#region Abstract ////////////////////////////////////////// 
		/// <summary>
		/// Implementations receive a rectangle with origin 0,0 and return the size their children
		/// occupy.
		/// </summary>
		protected abstract Size LayoutChildViews(Rectangle maxRect, bool calcPreferredSizeOnly);
		#endregion ////////////////////////////////////////////////


        INativeLayoutView _nativeLayoutView;
		/// <summary>
		/// Scroll bar size from the last layout; starts empty and is refreshed when the platform
		/// reports a different width.
		/// </summary>
		Size _scrollBarSizes = Size.Empty;
	}
}
