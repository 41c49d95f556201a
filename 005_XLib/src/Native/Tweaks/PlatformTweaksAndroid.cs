using XLib.Native.Tweaks;

namespace XLib.Native.Tweaks
{
    /// <summary>
    /// Android switches. They should be set before the platform code reads them.
    /// </summary>
    public class PlatformTweaksAndroid
    {
        public bool CastAutoConnectWhenInBackground = true; // Google Cast auto-connects when backgrounded
        public bool ButtonAllCaps = false; // When true, the text of XButtonView will be shown as all caps
        /// <summary>
        /// Off by default, so autocomplete and paste change text without raising key press events.
        /// </summary>
        public bool RaiseKeyPressEventsOnTextEditAutocompleteAndPaste = false;
        public bool NavigateBackTwiceToExit = false;
        public bool KillProcessAfterOnDestroy = false;
        public bool UseAudioFocus = true;
    }
}
