/*
 * Groups the per-platform option objects. Each readonly field keeps its object fixed, while the
 * options inside stay writable.
 */
using XLib.Native.Tweaks;

namespace XLib.Native.Tweaks
{
    public class PlatformTweaks
    {
        public readonly PlatformTweaksAndroid Android = new PlatformTweaksAndroid();
        public readonly PlatformTweaksWinForms WinForms = new PlatformTweaksWinForms();

        public readonly PlatformTweaksMauiAndroid MauiAndroid = new PlatformTweaksMauiAndroid();
        public readonly PlatformTweaksMauiWindows MauiWindows = new PlatformTweaksMauiWindows();
    }
}
