/*
 * Keeps the money and prizes page's section open states and which prize count is highlighted.
 * Section states are saved between runs, while the highlighted count is not.
 */
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public class MoneyAndPrizesViewModel : BasePageViewModel
    {
        public static MoneyAndPrizesViewModel DebugInstance;

        public MoneyAndPrizesViewModel()
        {
            if (XLog.IsDebug || XLog.DEBUGCAT)
            {
                DebugInstance = this;
            }

            MoneySectionExpanded = true;
            PrizesSectionExpanded = true;
            DisplayFormatSectionExpanded = true;
            // Opens by default only for users with the feature, so App.SubscriptionLevel must
            // already be set up.
            AutoPrizeCountSectionExpanded = App.UserHasFeatureAutoPrizeCount;
            SettingsSectionExpanded = true;
            PrizeCountHighlighted = 2;
            // Left out of saving, so every new instance starts with a highlight of 2. The getter
            // returns 0 until a value is set.
            DontSaveProperty("PrizeCountHighlighted");

            InitAutoSaveRestore("MoneyAndPrizesPage");
        }

        public bool MoneySectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool PrizesSectionExpanded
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

        public bool AutoPrizeCountSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public bool SettingsSectionExpanded
        {
            set
            {
                Set(value);
            }
        }

        public int PrizeCountHighlighted
        {
            get
            {
                return GetInt(0);
            }
            set
            {
                Set(value);
            }
        }
    }
}
