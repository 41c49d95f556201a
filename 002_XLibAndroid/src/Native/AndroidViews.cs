/*
 * Android implementation of NativeViews. At construction it reads the display metrics and sets
 * DPI, native and default font sizes, device pixel scaling and the drag threshold. It hosts the
 * app's root XView in an XViewHostControl that Init places inside the supplied LinearLayout, and
 * it hands out an Android-backed native view for each XLib view type. Init must run before AppView
 * is assigned, because the setter does nothing until the host control exists. Idiom and
 * orientation are read from the current configuration on every access.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using XLib;
using XLib.Native;
using XLib.Views;
using XLibAndroid.Controls;
using XLibAndroid.Native.Views;

namespace XLibAndroid.Native
{
	public class AndroidViews : NativeViews
	{
		public enum FontScalingModes
		{
			ScreenWidthOf25Lines,
			ModerateScalingToScreenHeight
		}

		/// <summary>
		/// Static and read only in the constructor, so it must be set before an AndroidViews
		/// instance is created.
		/// </summary>
		public static FontScalingModes FontScalingMode = FontScalingModes.ModerateScalingToScreenHeight;

		private Context _context;

		private LinearLayout _mainLayout;

		private XViewHostControl _xViewHostControl;

		private global::Android.Util.DisplayMetrics _metrics;

		public AndroidViews(Context context, LinearLayout mainLayout)
			: base()
		{
			this._context = context;
			this._mainLayout = mainLayout;
			_metrics = context.Resources.DisplayMetrics;
			XDpi = _metrics.Xdpi;
			YDpi = _metrics.Ydpi;
			TextView textView = new TextView(context);
			// Android reports TextView.TextSize in pixels, so this records the platform's default
			// text size in pixels.
			DefaultNativeFontSize = textView.TextSize;
			if (FontScalingMode == FontScalingModes.ScreenWidthOf25Lines)
			{
				// One line of text is one twenty-fifth of the shorter screen side, converted to
				// density-independent units. For example, 1080 px at density 3 gives 1080 / 25 / 3
				// = 14.4.
				int shorterSidePixels = Math.Min(_metrics.WidthPixels, _metrics.HeightPixels);
				DefaultFontSize = shorterSidePixels / 25f / _metrics.Density;
				// Scaling is taken relative to the 160 dpi baseline.
				DevicePixelScaling = _metrics.Ydpi / 160f;
				// On tablets the computed size shrinks by 20%.
				if (UserInterfaceIdiom == XUserInterfaceIdiom.Tablet)
				{
					DefaultFontSize *= 0.8f;
				}
			}
			else
			{
				int longerSidePixels = Math.Max(_metrics.WidthPixels, _metrics.HeightPixels);
				float dpi = Math.Min(_metrics.Xdpi, _metrics.Ydpi);
				// Size grows by 2 per inch of the longer side, starting from 6.4. For example,
				// 1920 px at 480 dpi is 4 inches, giving 6.4 + 8 = 14.4.
				float screenFontSize = 6.4f + longerSidePixels / dpi * 2f;
				// This ratio carries the user's system font-size preference into the default size.
				float fontScale = _metrics.ScaledDensity / _metrics.Density;
				DefaultFontSize = screenFontSize * fontScale;
				// The TextSize setter takes scaled units. Measuring "M" at this size yields its
				// pixel width, and dividing by 14 turns it into the pixel scaling factor.
				textView.TextSize = DefaultFontSize;
				float mWidth = textView.Paint.MeasureText("M");
				DevicePixelScaling = mWidth / 14f;
			}
			global::Android.Views.ViewConfiguration viewConfiguration = global::Android.Views.ViewConfiguration.Get(context);
			// Touch slop is reported in pixels for this device.
			DragStartThreshold = viewConfiguration.ScaledTouchSlop;
			global::Android.Util.Log.Debug("XLibLog", "Created AndroidViews");
			global::Android.Util.Log.Debug("XLibLog", "ScaledDensity = " + _metrics.ScaledDensity.ToString());
			global::Android.Util.Log.Debug("XLibLog", "DevicePixelScaling = " + DevicePixelScaling.ToString());
			global::Android.Util.Log.Debug("XLibLog", "DefaultNativeFontSize = " + DefaultNativeFontSize.ToString());
			global::Android.Util.Log.Debug("XLibLog", "DefaultFontSize = " + DefaultFontSize.ToString());
			global::Android.Util.Log.Debug("XLibLog", "FontScalingMode = " + FontScalingMode.ToString());
		}

		public override void Init()
		{
			// Runs only once; later calls leave the existing host in place.
			if (_xViewHostControl == null)
			{
				_xViewHostControl = new XViewHostControl(_context);
				// -1, -1 means match parent in both directions, so the host fills the main layout.
				_xViewHostControl.LayoutParameters = new global::Android.Views.ViewGroup.LayoutParams(-1, -1);
				if (_mainLayout == null)
				{
					Utils.LogError("_mainLayout is null!");
				}
				// Any children already in the main layout are replaced by the host control.
				_mainLayout.RemoveAllViews();
				_mainLayout.AddView(_xViewHostControl);
			}
		}

		public override XView AppView
		{
			set
			{
				// If Init has not run yet, the assertion fails and the assignment is skipped.
				if (XLog.AssertNotNull(_xViewHostControl, "_xViewHostControl", "AppView"))
				{
					_xViewHostControl.XView = value;
				}
			}
		}

		public override XUserInterfaceIdiom UserInterfaceIdiom
		{
			get
			{
				// A smallest screen width of 600 dp or more counts as a tablet.
				if (_context.Resources.Configuration.SmallestScreenWidthDp >= 600)
				{
					return XUserInterfaceIdiom.Tablet;
				}
				return XUserInterfaceIdiom.Phone;
			}
		}

		public override XOrientation DeviceOrientation
		{
			get
			{
				// Every orientation other than landscape is reported as vertical.
				if (_context.Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape)
				{
					return XOrientation.Horizontal;
				}
				return XOrientation.Vertical;
			}
		}

		/// <summary>
		/// Each factory wraps the given XLib view in its Android counterpart, built on the same
		/// context.
		/// </summary>
		public override XLib.Native.Views.INativeLayoutView CreateLayoutView(XLayoutView xParent)
		{
			return new AndroidLayoutView(_context, xParent);
		}

		public override XLib.Native.Views.INativeTextView CreateTextView(XTextView xTextView)
		{
			return new AndroidTextView(_context, xTextView);
		}

		public override XLib.Native.Views.INativeTextEditView CreateTextEditView(XTextEditView xTextEditView)
		{
			return new AndroidTextEditView(_context, xTextEditView);
		}

		public override XLib.Native.Views.INativeButtonView CreateButtonView(XButtonView xButtonView)
		{
			return new AndroidButtonView(_context, xButtonView);
		}

		public override XLib.Native.Views.INativeCheckboxView CreateCheckboxView(XCheckboxView xCheckboxView)
		{
			return new AndroidCheckboxView(_context, xCheckboxView);
		}

		public override XLib.Native.Views.INativeRadioButtonView CreateRadioButtonView(XRadioButtonView xRadioButtonView)
		{
			return new AndroidRadioButtonView(_context, xRadioButtonView);
		}

		public override XLib.Native.Views.INativeCustomView CreateCustomView(XCustomView xCustomView)
		{
			return new AndroidCustomView(_context, xCustomView);
		}

		public override XLib.Native.Views.INativeWebView CreateWebView(XWebView xWebView)
		{
			return new AndroidWebView(_context, xWebView);
		}

		public override XLib.Native.Views.INativeWebView2 CreateWebView2(XWebView2 xWebView2)
		{
			return new AndroidWebView2(_context, xWebView2);
		}

		public override XLib.Native.Views.INativeDatePickerView CreateDatePickerView(XDatePickerView xDatePickerView)
		{
			return new AndroidDatePickerView(_context, xDatePickerView);
		}

		public override void NotificationMessage(string msg)
		{
			// The toast is always shown from the UI thread, and any exception there is logged
			// rather than thrown.
			XObject.RunOnUIThread(delegate
			{
				try
				{
					global::Android.Widget.Toast.MakeText(_context, msg, global::Android.Widget.ToastLength.Short).Show();
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			});
		}

		public override XLib.Native.Views.INativeMessageBox CreateNativeMessageBox(XMessageBox messageBox)
		{
			// A null message box fails the assertion, and the method returns null.
			if (!XLog.Assert(messageBox != null, "CreateNativeMessageBox", "CreateNativeMessageBox"))
			{
				return null;
			}
			return new AndroidMessageBox(_context, messageBox);
		}
	}
}
