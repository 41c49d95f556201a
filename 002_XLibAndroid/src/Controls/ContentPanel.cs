using Android.Content;
using Android.Views;

namespace XLibAndroid.Controls
{
	/// <summary>
	/// Holds the native views of an XLayoutView's children. They place themselves through their
	/// ViewRect, so the panel's own layout pass leaves them where they are.
	/// </summary>
	public class ContentPanel : ViewGroup
	{
		public ContentPanel(Context context) : base(context)
		{
		}

		/// <summary>
		/// The extent of the children: the largest right and bottom edges.
		/// </summary>
		public System.Drawing.Point GetControlBounds()
		{
			int right = 0;
			int bottom = 0;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
				{
					continue;
				}
				right = System.Math.Max(right, child.Right);
				bottom = System.Math.Max(bottom, child.Bottom);
			}
			return new System.Drawing.Point(right, bottom);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			System.Drawing.Point bounds = GetControlBounds();
			SetMeasuredDimension(ResolveSize(bounds.X, widthMeasureSpec), ResolveSize(bounds.Y, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}
	}
}
