/*
 * WinForms window options: whether the main window position is saved, and dialog and client sizes
 * as width and height, portrait then landscape.
 */
using XLib.Native.Tweaks;
using System.Drawing;

namespace XLib.Native.Tweaks
{
    public class PlatformTweaksWinForms
    {
        public bool SaveAndRestoreMainWindowPosition = true;
        public Size CustomDialogPortraitSize = new Size(500, 800);
        public Size CustomDialogLandscapeSize = new Size(800, 500);
        public Size PortraitClientSize = new Size(432, 717);
        public Size LandscapeClientSize = new Size(800, 500);
    }
}
