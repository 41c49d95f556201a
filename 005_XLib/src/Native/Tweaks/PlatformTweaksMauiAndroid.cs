/*
 * Holds no options; it gives the MauiAndroid slot a type.
 */
using XLib.Native.Tweaks;

namespace XLib.Native.Tweaks
{
    public class PlatformTweaksMauiAndroid
    {
    }
}
