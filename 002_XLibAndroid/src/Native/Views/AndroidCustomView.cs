/*
 * Backs an XCustomView with the base view itself and no content control, registering the default
 * click and touch handlers on itself so touches reach the XView, which also paints the view
 * through OnDraw.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using XLib;
using XLib.Native;

namespace XLibAndroid.Native.Views
{
	public class AndroidCustomView : AndroidBaseView, XLib.Native.Views.INativeCustomView, XLib.Native.Views.INativeView
	{
		public AndroidCustomView(Context context, XLib.Views.XCustomView xView)
			: base(context, xView)
		{
			AddDefaultClickListeners(this);
		}
	}
}
