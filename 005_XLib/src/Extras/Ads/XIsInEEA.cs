/*
 * Read-only nullable flag. Nothing in this class assigns it, so it reads null.
 */
namespace XLib.Extras.Ads
{
	public static class XIsInEEA
	{
		static bool? _isInEEA;

		public static bool? IsInEEA => _isInEEA;
	}
}
