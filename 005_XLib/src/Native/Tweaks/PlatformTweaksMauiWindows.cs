/*
 * Keyboard navigation options for MAUI on Windows, plus the settings key for window position.
 */
using XLib.Native.Tweaks;

namespace XLib.Native.Tweaks
{
    public class PlatformTweaksMauiWindows
    {
        public bool UseEscapeKeyToNavigateBack = true;
        public bool UseShiftEscapeKeyToExitApp = true;
        public string MainWindowPosSettingName = "MainWindowPos";
    }
}
