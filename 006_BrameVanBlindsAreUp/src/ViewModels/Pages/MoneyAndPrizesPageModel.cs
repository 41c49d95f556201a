/*
 * Holds the expanded state of five page sections and the highlighted prize count. Defaults are set
 * first, and PrizeCountHighlighted is excluded from saving before auto-save and restore start.
 */
namespace BrameVan.BlindsAreUp.ViewModels.Pages;

public class MoneyAndPrizesPageModel : BasePageModel
{
	public bool MoneySectionExpanded { get => Get(true); set => Set(value); }
	public bool PrizesSectionExpanded { get => Get(true); set => Set(value); }
	public bool DisplayFormatSectionExpanded { get => Get(true); set => Set(value); }
	public bool AutoPrizeCountSectionExpanded { get => Get(true); set => Set(value); }
	public bool SettingsSectionExpanded { get => Get(true); set => Set(value); }

	public int PrizeCountHighlighted { get => GetInt(0); set => Set(value); }

	public MoneyAndPrizesPageModel()
	{
		MoneySectionExpanded = true;
		PrizesSectionExpanded = true;
		DisplayFormatSectionExpanded = true;
		// This section starts expanded only when the user has the auto prize count feature.
		AutoPrizeCountSectionExpanded = AppConfig.UserHasFeatureAutoPrizeCount;
		SettingsSectionExpanded = true;

		PrizeCountHighlighted = 2;
		// PrizeCountHighlighted is not persisted, so it returns to 2 on each construction.
		DontSaveProperty(nameof(PrizeCountHighlighted));

		InitAutoSaveRestore("MoneyAndPrizesPage");
	}
}
