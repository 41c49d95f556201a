namespace XLib.Native.OSAndroid
{
	/// <summary>
	/// http://developer.android.com/guide/topics/manifest/uses-sdk-element.html
	/// </summary>
	public enum AndroidVersion 
	{
		/// <summary>
		/// Values equal the Android API level, so they can be compared directly with the running
		/// SDK number.
		/// </summary>
		Android_3_Api_11_Honeycomb = 11,			// The first version of Android targeted at tablets 
		Android_4_0_Api_14_IceCreamSandwich = 14,	// Combining Ice Cream Sandwich for phones with Honeycomb's tablet optimizations.
		Android_4_1_Api_16_JellyBean = 16,			// Based on Ice Cream Sandwich; performance build targeting a reduction in UI latency.
		Android_4_2_Api_17_JellyBean_MR1 = 17,		// Based on Jelly Bean. Miscellaneous features such as multiple users and Miracast.
		Android_4_3_Api_18_JellyBean_MR2 = 18,		// Based on Jelly Bean. Bluetooth Smart, restricted profiles, per-app notification access, OpenGL 3.0 support, hardware-backed keystore, DRM APIs.
		Android_4_4_Api_19_KitKat = 19,				// Cosmetic changes showing off new multimedia framework capabilities (e.g., 1080p video); new platform features motion counter, step detector.
		/// <summary>
		/// Levels 22, 25 and 27 have no entry; compare with &gt;= rather than looking up an exact
		/// match.
		/// </summary>
		Android_5_Api_21_Lollipop = 21,				// (login via tokens instead of passwords); 64-bit support via the Android Runtime. New multimedia frameworks. Shadow rendering APIs. New animation capabilities. 
		Android_6_Api_23_Marshmallow = 23,			// Runtime permissions, fingerprint support.
		Android_7_Api_24_Nougat = 24,
		Android_8_Api_26_Oreo = 26,
		Android_9_Api_28_Pie = 28,
		Android_10_Api_29_Q = 29,
		Android_11_Api_30_R = 30,
		Android_12_Api_31_S = 31,
		Android_12L_Api_32_S_V2 = 32,
		Android_13_Api_33_T = 33,
		Android_14_Api_34_U = 34,
		Android_15_Api_35_V = 35,
	}
}
