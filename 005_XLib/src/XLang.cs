using System;

namespace XLib
{
	/// <summary>
	/// Constants for locale/language-related items that cannot be dynamically adapted
	/// to the locale/language being used at runtime (but reference strings defined in
	/// the locale/language-specific resource files).
	/// </summary>
	public static class XLang
	{
        /// <summary>
        /// Version of `TAP` used in some strings, e.g. `"TAP_CLICK"`.  On Android it is `Tap`,
        /// and on other platforms it is `Click`.
        /// </summary>
        public static string TAP_CLICK;

        /// <summary>
        /// Version of `Tapping` used in some strings, e.g. `"TAPPING_CLICKING"`.  On Android it is `Tapping`,
        /// and on other platforms it is `Clicking`.
        /// </summary>
        public static string TAPPING_CLICKING;

        /// <summary>
        /// Version of `Swipe` used in some strings, e.g. `"SWIPE_DRAG"`.  On Android it is `Swipe`,
        /// and on other platforms it is `Drag` instead.
        /// </summary>
        public static string SWIPE_DRAG;

        /// <summary>
        /// Colour spelled in the UK way.
        /// </summary>
        public static string COLOR;

        /// <summary>
        /// Colours spelled in the UK way.
        /// </summary>
        public static string COLORS;

        /// <summary>
        /// This is set only in the static constructor. It is "OS" for any platform other than
        /// Android or Windows.
        /// </summary>
        public static string OsName;

        // Strings with special characters (accents)

        public static readonly char[] CharsAccentedArray;
        public static readonly char[] CharsNoAccentArray;

		/// <summary>
		/// These values are fixed on the first access to XLang, using whatever XPlatform reports at
		/// that moment.
		/// </summary>
		static XLang()
		{
            // The two arrays are parallel: the same index maps an accented character to its plain
            // form (à at index 0 pairs with a). Both strings must keep the same length and order.
            CharsAccentedArray =
                "àèìòùÀÈÌÒÙäëïöüÄËÏÖÜâêîôûÂÊÎÔÛáéíóúÁÉÍÓÚðÐýÝãñõÃÑÕšŠžŽçÇåÅøØ"
                .ToCharArray();

            CharsNoAccentArray =
                "aeiouAEIOUaeiouAEIOUaeiouAEIOUaeiouAEIOUdDyYanoANOsSzZcCaAoO"
                .ToCharArray();

            // TAP_CLICK is slightly different for Android
            TAP_CLICK = XPlatform.IsAndroid ? "Tap" : "Click";

            // TAPPING_CLICKING is slightly different for Android
            TAPPING_CLICKING = XPlatform.IsAndroid ? "Tapping" : "Clicking";

            // SWIPE_DRAG is slightly different for Android
            SWIPE_DRAG = XPlatform.IsAndroid ? "Swipe" : "Drag";

            // UK/US spelling variations
            COLOR = "Colour";
            COLORS = "Colours";

            // OS name
            if (XPlatform.IsAndroid)
            {
                OsName = "Android";
            }
            else if (XPlatform.IsWindows)
            {
                OsName = "Windows";
            }
            else
            {
                OsName = "OS";
            }
        }

    }
}
