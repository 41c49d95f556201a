/*
 * Backs two run-tourney button flags. The quick-setup flag is loaded from and saved to app
 * settings and defaults to shown, while the upgrade flag is computed from ad consent state.
 */
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels.Pages {
    public partial class RunTourneyPageModel: BasePageModel {

        public bool ShowUpgradeButton {
            get { return GetBool(false, "ShowUpgradeButton"); }
            set { Set(value, "ShowUpgradeButton"); }
        }

        public bool ShowQuickSetupButton {
            get { return GetBool(false, "ShowQuickSetupButton"); }
            set { Set(value, "ShowQuickSetupButton"); }
        }

        private void Load() {
            ISettings settings = XPlatform.AppSettings(true);
            ShowQuickSetupButton = settings.GetBoolean("RunTourneyPage.ShowQuickSetupButton", true);
        }

        private void Save() {
            ISettings settings = XPlatform.AppSettings(true);
            settings.SetBoolean("RunTourneyPage.ShowQuickSetupButton", ShowQuickSetupButton);
        }

        private void UpdateShowUpgradeButton() {
            // True only when ads are shown and ad removal is available, e.g. ShowAds true with
            // CanRemoveAds false gives false.
            ShowUpgradeButton = XAdsConsent.ShowAds.Value && XAdsConsent.CanRemoveAds.Value;
        }
    }
}
