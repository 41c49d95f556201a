/*
 * Holds the expanded state of the display settings page's six sections; the constructor expands
 * each one, then calls InitAutoSaveRestore with the key "DisplaySettingsPage", so any state it
 * applies comes after these defaults.
 */
using BrameVan.BlindsAreUp.ViewModels.Pages;

namespace BrameVan.BlindsAreUp.ViewModels.Pages
{
    public class DisplaySettingsPageModel : BasePageModel
    {
        public static DisplaySettingsPageModel DebugInstance;

        public DisplaySettingsPageModel() 
        {
            if (XLib.XLog.IsDebug || XLib.XLog.DEBUGCAT)
            {
                DebugInstance = this;
            }
            MainDisplaySectionExpanded = true;
            SidebarSectionExpanded = true;
            FormatBlindChipValuesSectionExpanded = true;
            ColoursSectionExpanded = true;
            ControlsSectionExpanded = true;
            ScreenSectionExpanded = true;
            InitAutoSaveRestore("DisplaySettingsPage");
        }
        /// <summary>
        /// These properties are write-only: each setter passes its value to the base class's Set,
        /// and no getter is declared here.
        /// </summary>
        public bool MainDisplaySectionExpanded { set => Set(value); }
        public bool SidebarSectionExpanded { set => Set(value); }
        public bool FormatBlindChipValuesSectionExpanded { set => Set(value); }
        public bool ColoursSectionExpanded { set => Set(value); }
        public bool ControlsSectionExpanded { set => Set(value); }
        public bool ScreenSectionExpanded { set => Set(value); }
    }
}
