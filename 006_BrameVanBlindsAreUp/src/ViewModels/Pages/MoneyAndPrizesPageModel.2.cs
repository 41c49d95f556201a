/*
 * Holds a page's section-expanded flags and its highlighted prize count. The constructor sets
 * defaults first and then restores saved values over them, so saved state wins over the defaults.
 */
using BrameVan.BlindsAreUp.AppCode;
using XLib;
using XLib.Views;
using BlindsAreUpApp = BrameVan.BlindsAreUp.AppCode.App_Shared;

namespace BrameVan.BlindsAreUp.ViewModels.Pages {
    public partial class MoneyAndPrizesPageModel: BasePageModel {
        public MoneyAndPrizesPageModel() {
            if (XLog.IsDebug || XLog.DEBUGCAT) DebugInstance = this;
            MoneySectionExpanded = true;
            PrizesSectionExpanded = true;
            DisplayFormatSectionExpanded = true;
            // Open by default only when the user has the auto prize count feature.
            AutoPrizeCountSectionExpanded = AppConfig.UserHasFeatureAutoPrizeCount;
            SettingsSectionExpanded = true;

            PrizeCountHighlighted = 2;
            // Registered with DontSaveProperty before InitAutoSaveRestore runs, so the restore
            // step already knows about it.
            DontSaveProperty("PrizeCountHighlighted");

            // Must stay last: restoring earlier would let the defaults set above overwrite the
            // saved values.
            InitAutoSaveRestore("MoneyAndPrizesPage");
        }

        public bool MoneySectionExpanded {
            set { Set(value, "MoneySectionExpanded"); }
        }

        public bool PrizesSectionExpanded {
            set { Set(value, "PrizesSectionExpanded"); }
        }

        public bool DisplayFormatSectionExpanded {
            set { Set(value, "DisplayFormatSectionExpanded"); }
        }

        public bool AutoPrizeCountSectionExpanded {
            set { Set(value, "AutoPrizeCountSectionExpanded"); }
        }

        public bool SettingsSectionExpanded {
            set { Set(value, "SettingsSectionExpanded"); }
        }

        public int PrizeCountHighlighted {
            get { return GetInt(0, "PrizeCountHighlighted"); }
            set { Set(value, "PrizeCountHighlighted"); }
        }
    }
}
