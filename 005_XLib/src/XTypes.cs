/*
 * Small shared contracts and enumerations: decimal formatting parameters, a typed key/value
 * settings store, alignment and stretch modes, binding directions, permissions, sound types and
 * the user interface idiom.
 */
using System;

namespace XLib
{
	public interface IDecimalParams
	{
		int Places { get; }
		int PlacesMult { get; }
		string NumberFormat { get; }
		string CurrencyFormat { get; }
	}

	/// <summary>
	/// Each typed getter has a matching setter and an optional default value: false, zero, or null
	/// for strings.
	/// </summary>
	public interface ISettings
	{
		void Remove (string key);
		bool Contains (string key);

		bool GetBoolean (string key, bool defaultValue = false);
		double GetDouble (string key, double defaultValue = 0d);
		float GetFloat (string key, float defaultValue = 0f);
		int GetInt (string key, int defaultValue = 0);
		long GetLong (string key, long defaultValue = 0L);
		string GetString (string key, string defaultValue = null);

		void SetBoolean (string key, bool value);
		void SetDouble (string key, double value);
		void SetFloat (string key, float value);
		void SetInt (string key, int value);
		void SetLong (string key, long value);
		void SetString (string key, string value);
	}

	public enum XAlignment
	{
		Default,
		Start,
		Center,
		End,
		Fill,
	}

	public class XCommandLineArgs
	{
		public static string OverrideArgs;
	}

	public enum XContentStretch
	{
		None,
		Stretch,
		Fit,
		Fill,
	}

	public enum XObjectBindingType
	{
		TwoWay,
		OneWayToSource,
		OneWayToTarget,
	}

	public enum XPermission
	{
		ReadExternalStorage,
		ReadMediaAudio,
		ReadMediaImages,
		ReadMediaVideo,
		Notifications,
	}

	/// <summary>
	/// The values are bit flags, so types combine with |. For example, Ringtone | Alarm is 5.
	/// Unknown is 0, meaning no bits are set, and All is 7.
	/// </summary>
	[Flags]
	public enum XSystemSoundType
	{
		Unknown = 0,
		Ringtone = 1,
		Notification = 2,
		Alarm = 4,
		All = Ringtone | Notification | Alarm,
	}

	public enum XUserInterfaceIdiom
	{
		None,
		Phone,
		Tablet,
		Desktop,
	}
}
