/*
 * Gives this abstract view a native custom view, which XPlatform.NativeViews creates on the first
 * NativeView read; later reads reuse it.
 */
using XLib.Native.Views;

namespace XLib.Views
{
	public abstract class XCustomView : XView
	{
		public XCustomView()
			: base()
		{
		}

		public XCustomView(string name)
			: base(name)
		{
		}

		public override INativeView NativeView
		{
			get
			{
				if (_nativeCustomView == null)
				{
					_nativeCustomView = XPlatform.NativeViews.CreateCustomView(this);
				}
				return _nativeCustomView;
			}
		}

		private INativeCustomView _nativeCustomView;
	}
}
