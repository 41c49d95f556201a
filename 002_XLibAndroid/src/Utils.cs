using System;
using System.Drawing;
using Android.Views;
using XLib;
using XLib.Native.OSAndroid;

namespace XLibAndroid
{
	/// <summary>
	/// Conversions between XLib and Android values, and the running API level checks.
	/// </summary>
	public static class Utils
	{
		public static bool ApiAtLeast(AndroidVersion version)
		{
			return (int)Android.OS.Build.VERSION.SdkInt >= (int)version;
		}

		public static bool ApiLessThan(AndroidVersion version)
		{
			return (int)Android.OS.Build.VERSION.SdkInt < (int)version;
		}

		/// <summary>
		/// Chromebooks run Android apps on ARC, whose device names start with "cheets".
		/// </summary>
		public static bool IsChromebook()
		{
			return Android.OS.Build.Hardware != null && Android.OS.Build.Hardware.StartsWith("cheets", StringComparison.Ordinal);
		}

		public static void LogError(string message)
		{
			XLog.Error(message);
		}

		public static Android.Graphics.Color ToAndroidColor(this Color color)
		{
			return new Android.Graphics.Color(color.R, color.G, color.B, color.A);
		}

		public static Android.Graphics.Rect ToRect(Rectangle rect)
		{
			return new Android.Graphics.Rect(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public static Rectangle ToNetRectangle(Android.Graphics.Rect rect)
		{
			return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		/// <summary>
		/// Rounds outwards, so the rectangle covers all of the float one.
		/// </summary>
		public static Rectangle ToNetRectangle(Android.Graphics.RectF rect)
		{
			return Rectangle.FromLTRB((int)Math.Floor(rect.Left), (int)Math.Floor(rect.Top), (int)Math.Ceiling(rect.Right), (int)Math.Ceiling(rect.Bottom));
		}

		/// <summary>
		/// Start/Default are left or top, End right or bottom, Center and Fill centre.
		/// </summary>
		public static GravityFlags ToGravityFlags(this XContentAlignment alignment)
		{
			GravityFlags horizontal = alignment.HorizontalAlignment switch
			{
				XAlignment.End => GravityFlags.Right,
				XAlignment.Center => GravityFlags.CenterHorizontal,
				XAlignment.Fill => GravityFlags.CenterHorizontal,
				_ => GravityFlags.Left,
			};
			GravityFlags vertical = alignment.VerticalAlignment switch
			{
				XAlignment.End => GravityFlags.Bottom,
				XAlignment.Center => GravityFlags.CenterVertical,
				XAlignment.Fill => GravityFlags.CenterVertical,
				_ => GravityFlags.Top,
			};
			return horizontal | vertical;
		}
	
		/// <summary>
		/// The key with the Ctrl, Alt and Shift of the event's meta state.
		/// </summary>
		public static XKeys ToXKeys(this KeyEvent e)
		{
			return XKeys.Combine(e.ToXKey(), e.IsCtrlPressed ? XKeys.Control : XKeys.None, e.IsAltPressed ? XKeys.Alt : XKeys.None)
				.Combine(e.IsShiftPressed ? XKeys.Shift : XKeys.None);
		}

		/// <summary>
		/// Named keys map to their XKeys; any other key is its character.
		/// </summary>
		private static XKeys ToXKey(this KeyEvent e)
		{
			switch (e.KeyCode)
			{
				case Keycode.Del: return XKeys.Backspace;
				case Keycode.Tab: return XKeys.Tab;
				case Keycode.Enter: return XKeys.Enter;
				case Keycode.Escape: return XKeys.Escape;
				case Keycode.DpadLeft: return XKeys.Left;
				case Keycode.DpadRight: return XKeys.Right;
				case Keycode.DpadUp: return XKeys.Up;
				case Keycode.DpadDown: return XKeys.Down;
				case Keycode.MoveHome: return XKeys.Home;
				case Keycode.MoveEnd: return XKeys.End;
				case Keycode.PageUp: return XKeys.PageUp;
				case Keycode.PageDown: return XKeys.PageDown;
				default: return new XKeys(e.UnicodeChar);
			}
		}
	}
}
