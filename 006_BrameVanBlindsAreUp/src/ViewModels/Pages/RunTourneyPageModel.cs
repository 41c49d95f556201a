/*
 * Shows the upgrade button only while both ad flags are true, and follows the seating model's
 * SeatingEnabled for the seating button. It then loads saved state and saves whenever
 * ShowQuickSetupButton changes.
 */
using XLib;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.ViewModels.Pages;

public partial class RunTourneyPageModel : BasePageModel
{
	private readonly XBlindsModel _blindsModel;
	public bool ShowSeatingButton { get => GetBool(false); set => Set(value); }


	public RunTourneyPageModel(XBlindsModel blindsModel)
	{
		_blindsModel = blindsModel;

		// A local function is used as the handler for both ad flags and is also run once at
		// startup.
		void UpdateShowUpgradeButton()
		{
			ShowUpgradeButton = XAdsConsent.ShowAds.Value && XAdsConsent.CanRemoveAds.Value;
		}

		XAdsConsent.ShowAds.Changed += UpdateShowUpgradeButton;
		XAdsConsent.CanRemoveAds.Changed += UpdateShowUpgradeButton;

		UpdateShowUpgradeButton();


		BindAndRunNow(_blindsModel.Seating, nameof(_blindsModel.Seating.SeatingEnabled), () =>
		{
			ShowSeatingButton = _blindsModel.Seating.SeatingEnabled;
		});


		// Load runs before the Save binding is added, so values set while loading do not trigger a
		// save through it.
		Load();
		Bind(nameof(ShowQuickSetupButton), Save);
	}
}
