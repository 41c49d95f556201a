using System.Drawing;
using Android.Content;
using Android.Views;
using XLib;
using XLib.Views;

namespace XLibAndroid.Controls
{
	/// <summary>
	/// Android view that hosts an XView tree: the XView's native view is its only child, and the
	/// XView is laid out over the whole host whenever the host is laid out.
	/// </summary>
	public class XViewHostControl : ViewGroup
	{
		private XView _xView;

		public XViewHostControl(Context context) : base(context)
		{
		}

		public XView XView
		{
			get
			{
				return _xView;
			}
			set
			{
				if (_xView == value)
				{
					return;
				}
				if (_xView != null)
				{
					_xView.IsTopTopLevelView = false;
					if (_xView.NativeView is View oldView && oldView.Parent == this)
					{
						RemoveView(oldView);
					}
				}
				_xView = value;
				if (_xView != null)
				{
					_xView.IsTopTopLevelView = true;
					View view = _xView.NativeView as View;
					if (XLog.AssertNotNull(view, "NativeView", "XView"))
					{
						// A view shown before (a dialog's view shown again) leaves its old host first.
						(view.Parent as ViewGroup)?.RemoveView(view);
						AddView(view);
					}
					LayoutXView();
				}
			}
		}

		/// <summary>
		/// An exact size is taken as given; otherwise the XView's preferred size within the room
		/// offered.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			if (_xView == null)
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
				return;
			}
			int width = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? XObject.UnconstrainedSize.Width : MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Unspecified ? XObject.UnconstrainedSize.Height : MeasureSpec.GetSize(heightMeasureSpec);
			Size preferred = Size.Empty;
			if (MeasureSpec.GetMode(widthMeasureSpec) != MeasureSpecMode.Exactly || MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Exactly)
			{
				preferred = _xView.GetPreferredSize(new Size(width, height));
			}
			SetMeasuredDimension(ResolveSize(preferred.Width, widthMeasureSpec), ResolveSize(preferred.Height, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			LayoutXView();
		}

		private void LayoutXView()
		{
			if (_xView != null && Width > 0 && Height > 0)
			{
				_xView.ViewRect = new Rectangle(0, 0, Width, Height);
			}
		}
	}
}
