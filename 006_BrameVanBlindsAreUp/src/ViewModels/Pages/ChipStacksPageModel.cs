/*
 * Holds the expanded state of the chip stacks page's three sections, all starting expanded, and
 * calls InitAutoSaveRestore under the key "ChipStacksPage" once those defaults are in place.
 */
using BrameVan.BlindsAreUp.ViewModels.Pages;

namespace BrameVan.BlindsAreUp.ViewModels.Pages
{
    public class ChipStacksPageModel : BasePageModel
    {
        /// <summary>
        /// Assigned only when XLog.IsDebug or XLog.DEBUGCAT is set, and each later construction
        /// replaces it with the newest instance.
        /// </summary>
        public static ChipStacksPageModel DebugInstance;

        public ChipStacksPageModel() 
        {
            if (XLib.XLog.IsDebug || XLib.XLog.DEBUGCAT)
            {
                DebugInstance = this;
            }
            StackSizesSectionExpanded = true;
            DisplayFormatSectionExpanded = true;
            ChipCalculatorSectionExpanded = true;
            InitAutoSaveRestore("ChipStacksPage");
        }
        public bool StackSizesSectionExpanded { set => Set(value); }

        public bool DisplayFormatSectionExpanded { set => Set(value); }

        public bool ChipCalculatorSectionExpanded { set => Set(value); }
    }
}
