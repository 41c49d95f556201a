/*
 * Keeps the display settings page's section open states. All seven sections default to open, and
 * InitAutoSaveRestore then replaces the defaults with any saved values and saves later changes.
 */
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public class DisplayPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Set only in debug builds or when DEBUGCAT is on; otherwise it stays null.
        /// </summary>
        public static DisplayPageViewModel DebugInstance;

        public DisplayPageViewModel()
        {
            if (XLog.IsDebug || XLog.DEBUGCAT)
            {
                DebugInstance = this;
            }

            SidebarSectionExpanded = true;
            MainDisplaySectionExpanded = true;
            FormatBlindChipValuesSectionExpanded = true;
            ColoursSectionExpanded = true;
            BackgroundSectionExpanded = true;
            ControlsSectionExpanded = true;
            ScreenSectionExpanded = true;

            // Must come after the defaults so that saved values win. The defaults themselves are
            // not saved, because the save task does not exist yet.
            InitAutoSaveRestore("DisplaySettingsPage");
        }

        public bool SidebarSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool MainDisplaySectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool FormatBlindChipValuesSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool ColoursSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool BackgroundSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool ControlsSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool ScreenSectionExpanded
        {
            set
            {
                Set(value);
            }
        }
    }
}
