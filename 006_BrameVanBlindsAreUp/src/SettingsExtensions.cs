/*
 * Stores two-decimal money values and one-decimal percentages in settings as doubles and converts
 * them back on read, passing the default through as a double too.
 */
using XLib;

namespace BrameVan.BlindsAreUp
{
	public static class SettingsExtensions
	{
		/// <summary>
		/// Round trips go through double, so a value keeps only what the XDecimal and double casts
		/// carry across.
		/// </summary>
		public static void SetMoneyInt(this ISettings settings, string key, XDecimal<DecimalParams2> value) { settings.SetDouble(key, (double)value); }
		public static XDecimal<DecimalParams2> GetMoneyInt(this ISettings settings, string key, XDecimal<DecimalParams2> defaultValue) { return (XDecimal<DecimalParams2>)settings.GetDouble(key, (double)defaultValue); }

		public static void SetPercent(this ISettings settings, string key, XDecimal<DecimalParams1> value) { settings.SetDouble(key, (double)value); }
		public static XDecimal<DecimalParams1> GetPercent(this ISettings settings, string key, XDecimal<DecimalParams1> defaultValue) { return (XDecimal<DecimalParams1>)settings.GetDouble(key, (double)defaultValue); }
	}
}
