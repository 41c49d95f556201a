using BrameVan.BlindsAreUp.Models;
using XLib;
using BlindsAreUpApp = BrameVan.BlindsAreUp.AppCode.App_Shared;

namespace BrameVan.BlindsAreUp.ViewModels.Pages {
    public partial class RunTourneyPageModel: BasePageModel {
        /// <summary>
        /// These settings are kept by hand with Load and Save rather than through
        /// InitAutoSaveRestore.
        /// </summary>
        public RunTourneyPageModel(XBlindsModel blindsModel) {
            _blindsModel = blindsModel;
            AppConfig.ShowAds.Changed += UpdateShowUpgradeButton;
            AppConfig.CanRemoveAds.Changed += UpdateShowUpgradeButton;
            UpdateShowUpgradeButton();

            // Load comes before the Bind so setting the loaded value does not write it straight
            // back.
            Load();
            // Only ShowQuickSetupButton is saved; the upgrade button state is worked out again
            // from AppConfig every time.
            Bind("ShowQuickSetupButton", Save, false);
        }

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
            // The quick setup button is shown when no value has been saved yet.
            ShowQuickSetupButton = settings.GetBoolean("RunTourneyPage.ShowQuickSetupButton", true);
        }

        private void Save() {
            ISettings settings = XPlatform.AppSettings(true);
            settings.SetBoolean("RunTourneyPage.ShowQuickSetupButton", ShowQuickSetupButton);
        }

        private void UpdateShowUpgradeButton() {
            // Shown only while ads are on and the user is able to remove them.
            ShowUpgradeButton = AppConfig.ShowAds.Value && AppConfig.CanRemoveAds.Value;
        }
    }
}
