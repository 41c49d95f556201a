/*
 * System settings screens that can be asked for, by name.
 */
namespace XLib.Native
{
	public enum SystemDialog
	{
		WifiSettings,
		CastSettings,
		SoundSettings,
		DisplaySettings,
		AboutDevice,
		TextToSpeechSettings,	// Android only
		BatteryOptimisationSettings	// Android only
	}
}
