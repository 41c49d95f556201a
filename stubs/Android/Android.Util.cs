// Stand-in for Android.Util of Mono.Android: display metrics of a phone-sized screen, unit
// conversion and the log (written to the console).
using System;

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public float Density { get; set; } = 3f;
		public float ScaledDensity { get; set; } = 3f;
		public float Xdpi { get; set; } = 480f;
		public float Ydpi { get; set; } = 480f;
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
		Pt = 3,
		In = 4,
		Mm = 5,
	}

	public static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip: return value * metrics.Density;
				case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
				case ComplexUnitType.In: return value * metrics.Xdpi;
				case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
				default: return value;
			}
		}
	}

	public static class Log
	{
		/// <summary>
		/// Messages below this level are not written; the host may raise it.
		/// </summary>
		public static int MinLevel = 4;

		private static int Write(int level, string tag, string message)
		{
			if (level >= MinLevel)
				Console.Error.WriteLine($"{"  VDIWE"[Math.Min(level, 6)]}/{tag}: {message}");
			return 0;
		}

		public static int Debug(string tag, string format, params object[] args) => Write(3, tag, args.Length == 0 ? format : string.Format(format, args));
		public static int Info(string tag, string message) => Write(4, tag, message);
		public static int Warn(string tag, string message) => Write(5, tag, message);
		public static int Error(string tag, string message) => Write(6, tag, message);
	}
}
