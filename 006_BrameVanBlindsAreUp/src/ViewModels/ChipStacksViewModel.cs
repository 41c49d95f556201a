/*
 * Keeps the chip stacks page's section open states. All sections default to open until
 * InitAutoSaveRestore restores saved values.
 */
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public class ChipStacksViewModel : BasePageViewModel
    {
        /// <summary>
        /// Set only in debug builds or when DEBUGCAT is on; otherwise it stays null.
        /// </summary>
        public static ChipStacksViewModel DebugInstance;

        public ChipStacksViewModel()
        {
            if (XLog.IsDebug || XLog.DEBUGCAT)
            {
                DebugInstance = this;
            }

            StackSizesSectionExpanded = true;
            DisplayFormatSectionExpanded = true;
            ChipCalculatorSectionExpanded = true;

            InitAutoSaveRestore("ChipStacksPage");
        }

        public bool StackSizesSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool DisplayFormatSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool ChipCalculatorSectionExpanded
        {
            set
            {
                Set(value);
            }
        }
    }
}
