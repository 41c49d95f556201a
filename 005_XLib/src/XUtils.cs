using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using XLib;
using XLib.Drawing;

namespace XLib
{
	public static class XUtils
	{
		/// <summary>
		/// Gets the number of *Ticks* since this DateTime in UTC timezone.
		/// This is used in duration calculations, NOT precision date calcs.
		/// </summary>
		public static long UtcTicks (this DateTime a)
		{
			return a.ToUniversalTime ().Ticks;
		}

		/// <summary>
		/// Converts a date into its serial date representation.
		/// This is the number of days since Jan 1 of the year 1 A.D.
		/// For precise date calcs; Ticks are available to about 13 digits.
		/// </summary>
		public static long SerialDate (this DateTime a)
		{
			// Integer division drops the time of day. For example, one day plus one tick gives 1.
			// Kind is ignored, so local and UTC values of the same instant can differ by a day.
			return a.Ticks / TimeSpan.TicksPerDay;
		}

		// HELPER FUNCTIONS

		/// <summary>
		/// Returns, for example, "Thursday, February 2, 2018"
		/// </summary>
		public static string ToLongDateStringWithDayOfWeek (this DateTime a, CultureInfo culture = null)
		{
			if (culture == null) culture = CultureInfo.CurrentCulture;

			var format = culture.DateTimeFormat.LongDatePattern;

			// Trim leading zeros
			var result = a.ToString (format, culture).TrimStart ('0');

			// If long date format doesn't already contain day of week; prepend it
			if (!format.Contains ("ddd")) {
				result = a.ToString ("dddd", culture) + ", " + result;
			}

			return result;
		}

		/// <summary>
		/// Formats date as "09:50:15" using -24-hour-clock.
		/// </summary>
		public static string ToHMSString (this DateTime a)
		{
			// Uses the current culture. Only the digits and ':' are fixed by the pattern.
			return a.ToString ("HH:mm:ss");
		}

		/// <summary>
		/// Formats date as number-concatenation "years-months-days", e.g. 2020-04-16.
		/// </summary>
		public static string ToYMD(this DateTime a, string sep = "-")
		{
			StringBuilder result = new StringBuilder();

			result.Append(FormatInt(a.Year,4));
			if (!String.IsNullOrEmpty(sep)) result.Append(sep);
			result.Append(FormatInt(a.Month,2));
			if (!String.IsNullOrEmpty(sep)) result.Append(sep);
			result.Append(FormatInt(a.Day,2));


			return  result.ToString();

		}


		/// <summary>
		/// Formats date as "Mon".
		/// </summary>
		public static string ToShortDayOfWeek(this DateTime a)
		{
			return a.ToString("ddd");
		}

		/// <summary>
		/// Formats date in format yyyy-MM-ddTHH:mm:sszzz
		/// zzz is the timezone offset.
		/// </summary>
		public static string ToIsoDateTimeOffset (this DateTime a)
		{
			return a.ToString ("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats DateTime as string.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="addSecondsInDefaultCase">If set to <c>true</c> then add the time down to seconds; and includes the trailing Z for Utc times.</param>
		/// <param name="includeMilliseconds">If set to <c>true</c> then include non-zero milliseconds - if addSeconds == true.</param>
		public static string ToIsoDateTime (this DateTime a, bool addSecondsInDefaultCase = true, bool includeMilliseconds = true)
		{
			StringBuilder result = new StringBuilder ();
			result.Append (FormatInt (a.Year, 4));
			result.Append ('-');
			result.Append (FormatInt (a.Month, 2));
			result.Append ('-');
			result.Append (FormatInt (a.Day, 2));
			if (addSecondsInDefaultCase) {
				result.Append ('T');
				result.Append (FormatInt (a.Hour, 2));
				result.Append (':');
				result.Append (FormatInt (a.Minute, 2));
				result.Append (':');
				result.Append (FormatInt (a.Second, 2));

				// Milliseconds appear only when non-zero, so whole-second times keep the short
				// form.
				if (includeMilliseconds && a.Millisecond > 0) {
					result.Append ('.');
					result.Append (FormatInt (a.Millisecond, 3));
				}
				// Semantic: use trailing 'z' to distinguish UTC times from otherwise ambigious
				if (a.Kind == DateTimeKind.Utc) {
					result.Append ('Z');
				}
			}
			return result.ToString ();
		}

		public static string ToIsoDate (this DateTime a)
		{
			// With false only "yyyy-MM-dd" is written, so includeMilliseconds has no effect.
			return ToIsoDateTime (a, false);
		}

		public static DateTime FromIsoDateTime (string a)
		{
			if (TryParseIsoDateTime (a, out DateTime result)) {
				return result;
			}
			XLog.Error ($"Invalid date/time string: '{a}'");
			// Failure is logged and returns MinValue, so callers must treat MinValue as "invalid".
			return DateTime.MinValue;
		}

		/// <summary>
		/// Parses date/time strings according to ISO-8601.
		/// This is more strict than the default framework parse.
		/// </summary>
		/// <returns><c>true</c> if date parsed successfully; otherwise <c>false</c>.</returns>
		/// <param name="input">String representing date</param>
		/// <param name="result">The output DateTime value, if valid. DateTimeKind.Utc if the input contains 'Z'; otherwise DateTimeKind.Local</param>
		public static bool TryParseIsoDateTime (string input, out DateTime result)
		{
			try {
				// A date part needs at least "yyyy-MM-dd", which is 10 characters.
				if (string.IsNullOrEmpty (input) || input.Length < 10) {
					result = DateTime.MinValue;
					return false;
				}

				int year, mon, dom;
				// Only fixed positions are read, so the separators at index 4 and 7 are never
				// checked, and single-digit parts such as "2020-4-16" fail.
				if (!int.TryParse (input.Substring (0, 4), out year) ||
				    !int.TryParse (input.Substring (5, 2), out mon) ||
				    !int.TryParse (input.Substring (8, 2), out dom)) {
					result = DateTime.MinValue;
					return false;
				}

				// Sanity check the date/time
				if (year < 0 || year > 9999 ||
				    mon < 1 || mon > 12 ||
				    dom < 1 || dom > 31) {
					result = DateTime.MinValue;
					return false;
				}

				var inputLower = input.ToLowerInvariant ();

				int hr = 0;
				int min = 0;
				int sec = 0;
				int ms = 0;

				// Any 't' anywhere turns on time parsing at fixed offsets 11, 14 and 17. Input
				// that is too short throws and is caught.
				if (inputLower.Contains ('t')) {
					if (!int.TryParse (input.Substring (11, 2), out hr) ||
					    !int.TryParse (input.Substring (14, 2), out min) ||
					    !int.TryParse (input.Substring (17, 2), out sec)) {
						result = DateTime.MinValue;
						return false;
					}

					// Parse milliseconds
					if (inputLower.Contains ('.') && input.Length >= 23) {
						if (!int.TryParse (input.Substring (20, 3), out ms)) {
							result = DateTime.MinValue;
							return false;
						}
					}
				}

				// An offset such as "+02:00" is not applied. Without 'Z' the value is just
				// labelled Local.
				DateTimeKind kind = inputLower.Contains ('z') ? DateTimeKind.Utc : DateTimeKind.Local;

				result = new DateTime (year, mon, dom, hr, min, sec, ms, kind);
				return true;
			} catch (Exception ex) {
				XLog.Error (ex);
				result = DateTime.MinValue;
				return false;
			}
		}

		public static DateTime FromIsoDate (string a)
		{
			// Drops any time part so the result is midnight. A null argument throws here before
			// any parsing.
			return FromIsoDateTime (a.Split ('t', 'T') [0]);
		}

		public static string ToYMDHMS (this DateTime a)
		{
			// MinValue acts as the "no date" marker and round-trips through FromYMDHMS as empty
			// text.
			return (a == DateTime.MinValue) ? "" : a.ToString ("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public static DateTime FromYMDHMS(string s)
		{
            // Note the space between dd and HH.
			// Specifies 24-hour closk time
            if (DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var result))
			{
				return result;
			}

            // Falls back to minutes-only input. Anything else, including empty text, gives
            // MinValue.
            if (DateTime.TryParseExact(s, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
            {
                return result;
            }

            return DateTime.MinValue;
        }

		/// <summary>
		/// Rounds the date to the current seconds.
		/// That is, truncates ticks such that Ticks are evenly divisible by TicksPerSecond.
		/// </summary>
		public static DateTime RoundToSeconds (this DateTime a)
		{
			// Truncates rather than rounds, for example 10:00:00.9 becomes 10:00:00. Kind is kept.
			return new DateTime (a.Year, a.Month, a.Day, a.Hour, a.Minute, a.Second, a.Kind);
		}

		/// <summary>
		/// Rounds the date to the current minute.
		/// That is, truncates seconds and ticks such that Ticks are evenly divisible by TicksPerMinute.
		/// </summary>
		public static DateTime RoundToMinutes (this DateTime a)
		{
			return new DateTime (a.Year, a.Month, a.Day, a.Hour, a.Minute, 0, a.Kind);
		}

		/// <summary>
		/// Left-pads with zeros, or spaces for negatives, up to nine padding characters. For
		/// example FormatInt(7,3) gives "007" and FormatInt(-5,3) gives " -5". Values already wider
		/// are never cut.
		/// </summary>
		public static string FormatInt (int amount, int numDigits)
		{
			string result = amount.ToString () ?? "";

			int width = result.Length;
			if (numDigits > width) {
				if (amount < 0) {
					result = "         " + amount.ToString ();
				} else {
					result = "000000000" + amount.ToString ();
				}
				result = result.Substring (result.Length - numDigits);
			}

			return result;
		}

		public static string FormatSizeAsBytes (long amount, int dps = 1)
		{
			// Order matters: the loop tries the largest unit first and stops at the first one that
			// rounds to at least 1.
			long[] sizeOrders = { // Must be same length as suffixOrders and dpsOrders
				0,
				1024, // kb
				1024 * 1024, // mb
				1024 * 1024 * 1024, // gb
			};
			string[] suffixOrders = { // Must be same length as sizeOrders and dpsOrders
				" bytes", " KB", " MB", " GB",
			};
			string suffixSingle = " byte";
			int[] dpsOrders = { // Must be same length as suffixOrders and sizeOrders
				0,
				dps,
				dps,
				dps,
			};

			return FormatSize (amount, sizeOrders, suffixOrders, suffixSingle, dpsOrders);
		}

		public static string FormatSize (long amount, long[] sizeOrders, string[] suffixOrders, string suffixSingle, int[] dpsOrders)
		{
			// Bad arrays or a negative amount are logged and the plain number is returned instead
			// of throwing.
			if (!XLog.AssertNotNull (sizeOrders, "sizeOrders", "FormatSize")
			    || !XLog.AssertNotNull (suffixOrders, "suffixOrders", "FormatSize")
			    || !XLog.AssertNotNull (dpsOrders, "dpsOrders", "FormatSize")
			    || !XLog.Assert (sizeOrders.Length == suffixOrders.Length && sizeOrders.Length == dpsOrders.Length, "sizeOrders, suffixOrders, and dpsOrders must be same length", "FormatSize")
			    || !XLog.Assert (amount >= 0, "amount must be >= zero", "FormatSize")) return amount.ToString ();

			for (int x = sizeOrders.Length - 1; x >= 0; x--) {
				var sizeOrder = sizeOrders [x];
				var dps = dpsOrders [x];
				if (!XLog.Assert (dps >= 0, "FormatSize")) dps = 0;

				var value = (double)amount;
				if (amount > 0 && sizeOrder > 0) {
					// Rounding happens before the >0 check. For example 1000 bytes with dps 1
					// gives 0.98 KB rounded to 1.0, so it shows "1.0 KB" rather than "1,000
					// bytes".
					value = Math.Round (((double)amount) / (double)sizeOrder, dps);
				}


				if ((long)value > 0 || x == 0) {
					var format = "{0:N" + dps.ToString () + "}";
					var suffix = suffixOrders [x];
					// Only an amount of exactly 1 uses the singular, for example "1 byte".
					if (amount == 1) suffix = suffixSingle;
					// N formatting uses the current culture's group and decimal separators, for
					// example "1,234 bytes".
					return string.Format (format, value) + suffix;
				}
			}

			XLog.InternalError ($"No sizeOrder for amount {amount}");
			return amount.ToString ();
		}

		private static List<Color> _namedColors = null;
		public static List<Color> NamedColors {
			get {
				// Lazy build without a lock; concurrent first reads may each build the list.
				if (_namedColors == null) {
					_namedColors = new List<Color> ();
					foreach (System.Reflection.PropertyInfo prop in typeof(Color).GetRuntimeProperties ()) {
						try {
							if (prop.PropertyType != typeof(Color))
								continue;
							var name = prop.Name;
							// Skipping Transparent keeps every listed colour visible.
							if (name == "Transparent")
								continue; // Don't pick transparent

							var color = Color.FromName (name);
							_namedColors.Add (color);
						} catch (Exception ex) {
							XLog.Error (ex);
						}
					}
					// Doesn't really matter, but sorted list looks nicer than Enumeration order
					_namedColors.Sort ((x, y) => {
						return x.Name.CompareTo (y.Name);
					});
				}

				return _namedColors;
			}
		}

		/// <summary>
		/// Return the HSB of the specified color.
		/// </summary>
		/// <param name="color">The color</param>
		/// <param name="hue">Hue [0 - 360]</param>
		/// <param name="saturation">Saturation [0 - 1.0]</param>
		/// <param name="brightness">Brightness [0 - 1.0]</param>
		public static void ToHSB (this Color color, out float hue, out float saturation, out float brightness)
		{
			hue = color.GetHue ();
			if (hue == 360)
				hue = 0f;
			saturation = color.GetSaturation ();
			brightness = color.GetBrightness ();
		}

		/// <summary>
		/// Return a color based on specificed HSB (Hue, Sat, Brightness)
		/// </summary>
		/// <param name="hue">Hue [0 - 360]</param>
		/// <param name="sat">Saturation [0 - 1.0]</param>
		/// <param name="brightness">Brightness [0 - 1.0]</param>
		/// <returns></returns>
		public static Color ColorFromHSB (float hue, float sat, float brightness)
		{
			// From: http://www.codeproject.com/Articles/19045/Manipulating-colors-in-NET-Part-1

			XLog.Assert (!(0 > hue) && !(360 < hue));
			XLog.Assert (!(0 > sat) && !(1 < sat));
			XLog.Assert (!(0 > brightness) && !(1 < brightness));

			//achromatic (grey)
			if (0.0f == sat) {
				// With zero saturation every channel equals brightness. For example 0.5 gives
				// 128,128,128, since Convert rounds half to even.
				return Color.FromArgb (Convert.ToInt32 (brightness * 255),
					Convert.ToInt32 (brightness * 255),
					Convert.ToInt32 (brightness * 255));
			}

			float t1, t2;

			if (0.5 < brightness) {
				t1 = brightness - brightness * sat + sat;
				t2 = brightness + brightness * sat - sat;
			} else {
				t1 = brightness + brightness * sat;
				t2 = brightness - brightness * sat;
			}

			// Splits the hue circle into six 60-degree sectors, 0 to 5. Each sector is a different
			// ordering of the channels in the switch below.
			int section = (int)Math.Floor (hue / 60.0f); // get hue segment

			// Moves the last sector to negative degrees so the offset below is 0 for sector 0 and
			// 5.
			if (hue >= 300) {
				hue -= 360;
			}

			hue /= 60;
			// Maps hue into a local position inside its sector. For example hue 90 is sector 1:
			// 1.5 minus 2 gives -0.5.
			hue -= 2.0f * (float)Math.Floor (((section + 1) % 6) / 2.0f);

			float t3;
			if (section % 2 == 0) {
				t3 = hue * (t1 - t2) + t2;
			} else {
				t3 = t2 - hue * (t1 - t2);
			}

			int t1Color = Convert.ToInt32 (t1 * 255);
			int t2Color = Convert.ToInt32 (t2 * 255);
			int t3Color = Convert.ToInt32 (t3 * 255);

			switch (section) {
				case 1:
					{
						return Color.FromArgb (t3Color, t1Color, t2Color);
					}
				case 2:
					{
						return Color.FromArgb (t2Color, t1Color, t3Color);
					}
				case 3:
					{
						return Color.FromArgb (t2Color, t3Color, t1Color);
					}
				case 4:
					{
						return Color.FromArgb (t3Color, t2Color, t1Color);
					}
				case 5:
					{
						return Color.FromArgb (t1Color, t2Color, t3Color);
					}
				// Sector 0, and hue 360 if it was passed, which floors to section 6.
				default:
					{
						return Color.FromArgb (t1Color, t3Color, t2Color);
					}
			}

		}

		public static int Luminance (this Color c)
		{
			// https://en.wikipedia.org/wiki/Luma_(video)
			// Coefficients from ITU-R 601-2, Adobe Flash, MATLAB, win-2.0
			return (c.R + c.R + c.B + c.G + c.G + c.G) / 6;
		}

		/// <summary>
		/// Converts from HSL color model values to value that can be passed to System.Drawing.Color.FromArgb()
		/// </summary>
		/// <param name="hue">The hue mapped to the value [0,360]</param>
		/// <param name="saturation">Saturation mapping to value [0,1]</param>
		/// <param name="luminosity">Luminance mapping to value [0,1]</param>
		/// <returns>Color</returns>
		public static Color ColorFromHSL (double hue, double saturation, double luminosity)
		{
			/*
			 L is the lightness of the color, 0 is black, 1 is white
			 H is the hue, and S is the saturation
			 stored as values between 0 and 1
			 This was ported from http://www.easyrgb.com, thought the others are 
				wrong or just don't work   
			 */
			byte r, g, b;

			if (saturation == 0.0) {
				r = (byte)Math.Round (luminosity * 255.0);
				g = (byte)Math.Round (luminosity * 255.0);
				b = (byte)Math.Round (luminosity * 255.0);
			} else {
				double t1, t2;
				// Converts degrees to a 0 to 1 fraction. The red and blue hues sit one third
				// either side.
				var h = hue / 360.0;

				if (luminosity < 0.5) {
					t2 = luminosity * (1 + saturation);
				} else {
					t2 = luminosity + saturation - luminosity * saturation;
				}

				t1 = 2.0 * luminosity - t2;

				double tr = h + (1.0 / 3.0);
				double tg = h;
				double tb = h - (1.0 / 3.0);

				tr = ColorCalc (tr, t1, t2);
				tg = ColorCalc (tg, t1, t2);
				tb = ColorCalc (tb, t1, t2);

				r = (byte)Math.Round (tr * 255.0);
				g = (byte)Math.Round (tg * 255.0);
				b = (byte)Math.Round (tb * 255.0);
			}

			return Color.FromArgb (r, g, b);
		}

		private static double ColorCalc(double c, double t1, double t2)
		{
			// Wraps the offset hue back into [0,1] once. Inputs outside [-1,2] are not fully
			// wrapped.
			if (c < 0) c += 1.0;
			if (c > 1) c -= 1.0;
			if (6.0 * c < 1.0) return t1 + (t2 - t1) * 6.0 * c;
			if (2.0 * c < 1.0) return t2;
			// The piecewise HSL ramp: rising over the first sixth, flat to one half, falling to
			// two thirds, then at the low value.
			if (3.0 * c < 2.0) return t1 + (t2 - t1) * ((2.0 / 3.0) - c) * 6.0;
			return t1;
		}


		/// <summary>
		/// Lighten the specified color.
		/// </summary>
		/// <param name="color">Color</param>
		/// <param name="amount">Amount by which to lighten (0.0 hue unaltered, 1.0 hue white)</param>
		public static Color Lighten (this Color color, double amount)
		{
			return Interpolate (color, Color.White, amount);
		}

		/// <summary>
		/// Darken the specified color.
		/// </summary>
		/// <param name="color">Color</param>
		/// <param name="amount">Amount by which to darken (0.0 hue unaltered, 1.0 hue black)</param>
		public static Color Darken (this Color color, double amount)
		{
			return Interpolate (color, Color.Black, amount);
		}

		/// <summary>
		/// Given a primary and secondary color interpolate between them
		/// </summary>
		/// <returns>Tweened value.</returns>
		/// <param name="c1">The primary color.</param>
		/// <param name="c2">The secondary color.</param>
		/// <param name="amount">Amount by which to move from c1 towards c2.</param>
		public static Color Interpolate (this Color c1, Color c2, double amount)
		{
			var c1a = c1.A;
			var c1r = c1.R;
			var c1g = c1.G;
			var c1b = c1.B;

			var c2a = c2.A;
			var c2r = c2.R;
			var c2g = c2.G;
			var c2b = c2.B;

			var r = Interpolate (c1r, c2r, amount);
			var g = Interpolate (c1g, c2g, amount);
			var b = Interpolate (c1b, c2b, amount);

			var a = Interpolate (c1a, c2a, amount);

			return Color.FromArgb (a, r, g, b);
		}

		public static int Interpolate (int a, int b, double amount)
		{
			// Truncates toward zero, so values from rounding down may be off by one. amount
			// outside 0 to 1 can leave 0 to 255 and make FromArgb throw.
			return (int)Interpolate ((double)a, (double)b, amount);
		}

		public static double Interpolate (double a, double b, double amount)
		{
			var span = (b - a) * amount;
			return a + span;
		}

		/// <summary>
		/// Converts an xml string to an instance of an object requested.
		/// </summary>
		/// <param name="xml"></param>
		/// <param name="objectType"></param>
		/// <returns></returns>
		[RequiresUnreferencedCode ("Members from serialized types may be trimmed if not referenced directly")]
		public static object FromXml (string xml, Type objectType)
		{
			try {
				var ser = new XmlSerializer (objectType);
				using (StringReader reader = new StringReader (xml)) {
					return ser.Deserialize (reader);
				}
			} catch (Exception ex) {
				XLog.Error (ex, $"Failed to convert '{objectType}' from xml");
				return null;
			}
		}

		public static string GetAssemblyAppShortName(Assembly asm)
		{
			if (!XLog.AssertNotNull (asm, "asm", "GetAssemblyAppShortName")) return "";

			var result = asm.GetCustomAttribute<AssemblyProductAttribute>();
			if (result != null) return result.Product;

			return "";
		}

		public static string GetAssemblyAppLongName(Assembly asm)
		{
			if (!XLog.AssertNotNull (asm, "asm", "GetAssemblyAppLongName")) return "";

			var result= asm.GetCustomAttribute<AssemblyDescriptionAttribute> ();
			if (result != null) return result.Description;

			var result2 = asm.GetCustomAttribute<AssemblyTitleAttribute> ();
			if (result2 != null) return result2.Title;

			return "";
		}

		public static string GetAssemblyCompanyName(Assembly asm)
		{
			if (!XLog.AssertNotNull (asm, "asm", "GetAssemblyCompanyName")) return "";

			var result = asm.GetCustomAttribute<AssemblyCompanyAttribute>();
			if(result != null)
				return result.Company;

			return "";
		}

		public static string GetAssemblyCopyright(Assembly asm)
		{
			if (!XLog.AssertNotNull (asm, "asm", "GetAssemblyCopyright")) return "";

			var result = asm.GetCustomAttribute<AssemblyCopyrightAttribute>();
			if (result != null)
				return result.Copyright;

			return "";
		}

		/// <summary>
		/// Gets this Application's version from 'Major.Minor.Build' as string.
		/// </summary>
		public static string GetAssemblyAppVersion (Assembly asm)
		{
			if (!XLog.AssertNotNull (asm, "asm", "GetAssemblyAppVersion")) return "";

			var result = asm.GetCustomAttribute<AssemblyFileVersionAttribute> ();
			// Throws if the file-version attribute is missing, because result is then null.
			var parts = result.Version.Split ('.');

			var mmb = parts [0] + "." + parts [1];
			if (parts.Length >= 3 && parts[2] != "0") mmb += "." + parts [2];
			// For Apple App Store; Cannot use anything but Major.Minor.Build

			return mmb;
		}

		public static string XorBase64String (string base64, int xorValue)
		{
			if (string.IsNullOrEmpty (base64))
				return "";

			var bytes = Convert.FromBase64String (base64);

			var bytesOut = new byte[bytes.Length];
			for (int i = 0; i < bytes.Length; i++) {
				var inValue = bytes [i];
				// Only the low byte of xorValue affects each byte. Applying the same value twice
				// restores the input.
				var outValue = (byte)(inValue ^ xorValue);

				bytesOut [i] = outValue;
			}

			var resultString = Convert.ToBase64String (bytesOut);
			return resultString;
		}

		public static void Pause (int milliseconds)
		{
			// Blocks the calling thread. Zero or negative values are logged and return at once.
			if (!XLog.Assert (milliseconds > 0, "milliseconds must be larger than zero", "Pause")) return;

			var task = Task.Delay (milliseconds);
			task.Wait ();
		}




	    public static XDirection4Way OppositeDirection (XDirection4Way d)
		{
			switch (d) {
				case XDirection4Way.Left: return XDirection4Way.Right;
				case XDirection4Way.Right: return XDirection4Way.Left;
				case XDirection4Way.Bottom: return XDirection4Way.Top;
				case XDirection4Way.Top: return XDirection4Way.Bottom;
				// None and any other value have no opposite.
				default: return XDirection4Way.None;
			}
		}
	}

}
