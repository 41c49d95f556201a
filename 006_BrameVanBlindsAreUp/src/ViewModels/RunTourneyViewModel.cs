/*
 * Decides whether the tournament page shows the upgrade button, recomputing it whenever
 * App.ShowAds or App.CanRemoveAds changes.
 */
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels
{
    public class RunTourneyViewModel : BasePageViewModel
    {
        private readonly XBlindsModel _blindsModel;

        public RunTourneyViewModel(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;

            App.ShowAds.Changed += UpdateShowUpgradeButton;
            App.CanRemoveAds.Changed += UpdateShowUpgradeButton;

            // Sets the button's starting state, since the handlers run only on later changes.
            UpdateShowUpgradeButton();
        }

        private void UpdateShowUpgradeButton()
        {
            // Shown only while ads are on and removing them can be bought.
            this.ShowUpgradeButton = App.ShowAds.Value && App.CanRemoveAds.Value;
        }

        public bool ShowUpgradeButton
        {
            get
            {
                return GetBool(false);
            }
            set
            {
                Set(value);
            }
        }
    }
}
