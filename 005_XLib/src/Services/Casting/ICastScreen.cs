/*
 * Cast target contract: display names plus a settable XView to show.
 */
using XLib.Views;

namespace XLib.Services.Casting
{
	public interface ICastScreen
	{
		XCollection<string> DisplayNames { get; }

		XView CastView { get; set; }
	}
}
