/*
 * Keeps the cast screen page's section open states. The device section defaults to open and the
 * blinds section to closed, and saved values restored by InitAutoSaveRestore replace these
 * defaults.
 */
namespace BrameVan.BlindsAreUp.ViewModels
{
    public class CastScreenPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Points to the most recently constructed instance.
        /// </summary>
        public static CastScreenPageViewModel Instance;

        public CastScreenPageViewModel()
        {
            Instance = this;

            CastDeviceScreenSectionExpanded = true;
            CastBlindsDisplaySectionExpanded = false;

            InitAutoSaveRestore("CastScreenPage");
        }

        public bool CastDeviceScreenSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool CastBlindsDisplaySectionExpanded
        {
            set
            {
                Set(value);
            }
        }
    }
}
