/*
 * Holds the expanded state of the cast screen page's two sections, setting initial values before
 * calling InitAutoSaveRestore with the key "CastScreenPage".
 */
using BrameVan.BlindsAreUp;
using BrameVan.BlindsAreUp.ViewModels.Pages;

namespace BrameVan.BlindsAreUp.ViewModels.Pages
{
    public class CastScreenPageModel : BasePageModel
    {
        public static CastScreenPageModel DebugInstance;

        public CastScreenPageModel()
        {
            if (XLib.XLog.IsDebug || XLib.XLog.DEBUGCAT)
            {
                DebugInstance = this;
            }
            CastDeviceScreenSectionExpanded = true;
            // Starts expanded only when AppConfig.UserHasFeatureCastBlindsDisplay is true;
            // otherwise it starts collapsed.
            CastBlindsDisplaySectionExpanded = AppConfig.UserHasFeatureCastBlindsDisplay;
            InitAutoSaveRestore("CastScreenPage");
        }
        public bool CastDeviceScreenSectionExpanded { set => Set(value); }

        public bool CastBlindsDisplaySectionExpanded { set => Set(value); }

    }
}
