/*
 * Wraps an Android Button for an XButtonView. The constructor records the button's default
 * padding, installs the button as the content control and syncs text, font, foreground colour and
 * padding. Later padding and back-colour changes are layered on top of the button's defaults.
 */
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Views;

namespace XLibAndroid.Native.Views
{
	public class AndroidButtonView : AndroidBaseView, XLib.Native.Views.INativeButtonView, XLib.Native.Views.INativeView
	{
		private Button _button;

		private XThickness _savePadding;

        protected XLib.Views.XButtonView _xButtonView { get { return (XLib.Views.XButtonView)XView; } }

		public AndroidButtonView(Context context, XButtonView xView)
			: base(context, xView)
		{
			_button = new Button(context);
			_button.Focusable = true;
			UpdateAllCaps();
			// The default padding is saved so XLib padding adds to it. For example, a default left
			// padding of 24 plus a device padding of 8 gives 32.
			_savePadding = new XThickness(_button.PaddingLeft, _button.PaddingTop, _button.PaddingRight, _button.PaddingBottom);
			AddView(_button);
			base.ContentControl = _button;
			OnXViewTextChanged();
			OnXViewFontChanged();
			OnXViewEffectiveForeColorChanged();
			OnXViewPaddingChanged();
		}

		public override bool SupportsPadding => true;

        protected override void OnXViewBackColorChanged()
        {
            base.OnXViewBackColorChanged();
            // Sets a solid colour on the button itself, replacing its default background drawable.
            _button.SetBackgroundColor(global::XLibAndroid.Utils.ToAndroidColor(_xButtonView.BackColor));
        }

		protected override void OnXViewPaddingChanged()
		{
			base.OnXViewPaddingChanged();
            XThickness pad = _xButtonView.DevicePadding;
			_button.SetPadding(_savePadding.Left + pad.Left, _savePadding.Top + pad.Top, _savePadding.Right + pad.Right, _savePadding.Bottom + pad.Bottom);
		}

		private void UpdateAllCaps()
		{
			// SetAllCaps is only called on API 14 and later, and only when the ButtonAllCaps tweak
			// is off.
			if (!global::XLibAndroid.Utils.ApiLessThan(XLib.Native.OSAndroid.AndroidVersion.Android_4_0_Api_14_IceCreamSandwich) && !XPlatform.Tweaks.Android.ButtonAllCaps)
			{
				_button.SetAllCaps(false);
			}
		}
	}
}
