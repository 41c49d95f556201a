/*
 * Backs the seating settings page. It holds three section-expansion flags, which are the only
 * persisted properties, plus text and flags derived from the shared seating model and the blinds
 * model's player tracking mode. The constructor restores saved state, then binds each source
 * property to the method that recomputes the matching display value. Most of these methods run
 * once immediately, so the page starts out consistent. The button handlers await the seating
 * model's dialogs.
 */
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;

namespace BrameVan.BlindsAreUp.ViewModels.Pages;

public class SeatingPageModel : BasePageModel
{
	private readonly XPagesViewModel _pagesViewModel;
	private readonly XBlindsModel _blindsModel;
	public readonly SeatingModel Seating;

	public bool ConfigurationSectionExpanded { get => Get(true); set => Set(value); }
	public bool DisplaySectionExpanded { get => Get(true); set => Set(value); }
	public bool CustomTableNamesSectionExpanded { get => Get(true); private set => Set(value); }

	public bool ShowTrackingModeWarning { get => GetBool(false); private set => Set(value); }
	public XBitmap? TrackingModeButtonImage { get => Get((XBitmap?)null); private set => Set(value); }

	public bool TableSeatDefinitionsEnabled { get => GetBool(false); private set => Set(value); }
	public string SeatingStatsTitleText { get => GetString(""); private set => Set(value); }
	public string ReservedSeatsListText { get => GetString(""); private set => Set(value); }

	public string ConfigurationSectionHeaderSummary { get => GetString(""); set => Set(value); }
	public string DisplaySectionHeaderSummary { get => GetString(""); private set => Set(value); }

	public SeatingPageModel(XPagesViewModel viewModel)
	{
		_pagesViewModel = viewModel;
		_blindsModel = _pagesViewModel.BlindsModel;
		Seating = _blindsModel.Seating;

		ConfigurationSectionExpanded = true;
		DisplaySectionExpanded = true;
		CustomTableNamesSectionExpanded = true;

		// Restoring happens after the defaults are set, so saved expansion states replace them.
		InitAutoSaveRestore("SeatingPage");

		// SeatingActive, TableIndexFormat and SeatDisplaySetting use plain Bind because their
		// handlers already run once through the BindAndRunNow calls for SeatingEnabled and
		// InitialReservedSeats.
		BindAndRunNow(_blindsModel, nameof(_blindsModel.PlayerTrackingMode), OnTrackingModeChanged);
		BindAndRunNow(Seating, nameof(Seating.SeatingEnabled), OnSeatingEnabledChanged);
		Bind(Seating, nameof(Seating.SeatingActive), OnSeatingEnabledChanged);
		BindAndRunNow(Seating, nameof(Seating.SeatingStatus), OnSeatingStatusChanged);
		BindAndRunNow(Seating, nameof(Seating.InitialReservedSeats), UpdateReservedSeatsListText);
		Bind(Seating, nameof(Seating.TableIndexFormat), UpdateReservedSeatsListText);
		Bind(Seating, nameof(Seating.SeatDisplaySetting), UpdateDisplaySectionHeaderSummary);

		UpdateShowTrackingModeWarning();
	}

	/// <summary>
	/// Auto-save is limited to the three expansion flags. Every other property is recomputed from
	/// the models.
	/// </summary>
	public override bool CanSaveProperty(string propertyName)
	{
		if (propertyName == nameof(ConfigurationSectionExpanded) || propertyName == nameof(DisplaySectionExpanded) ||
			propertyName == nameof(CustomTableNamesSectionExpanded))
		{
			return true;
		}

		return false;
	}

	public async Task OnUnseatedActionButtonClicked()
	{
		await Seating.ShowUnseatedActionDialogAsync();
	}

	public async Task<int> OnTableActionButtonClicked(TableStatus table)
	{
		return await Seating.ShowTableActionDialogAsync(table);
	}

	private void OnTrackingModeChanged()
	{
		UpdateShowTrackingModeWarning();
		UpdateTrackingModeButtonImage();
	}

	private void UpdateShowTrackingModeWarning()
	{
		// Any mode other than PlayerDatabase, NumbersOnly included, shows the warning.
		ShowTrackingModeWarning = (_blindsModel.PlayerTrackingMode != PlayerTrackingMode.PlayerDatabase);
	}

	private void UpdateTrackingModeButtonImage()
	{
		if (_blindsModel.PlayerTrackingMode == PlayerTrackingMode.PlayerDatabase)
		{
			TrackingModeButtonImage = XBitmap.FromResource(GetType().Assembly, "Images.PlayersInTourney.png");
		}
		else if (_blindsModel.PlayerTrackingMode == PlayerTrackingMode.NumbersOnly)
		{
			TrackingModeButtonImage = XBitmap.FromResource(GetType().Assembly, "Images.PlayerNumbers.png");
		}
		else
		{
			// For any other mode the error is logged and the previous image stays.
			XLog.Error($"Unsupported PlayerTrackingMode: '{_blindsModel.PlayerTrackingMode}'");
		}
	}

	private void OnSeatingEnabledChanged()
	{
		// This is true only while seating is enabled and not yet active, which is why
		// SeatingActive changes also route here.
		TableSeatDefinitionsEnabled = Seating.SeatingEnabled && !Seating.SeatingActive;
		ConfigurationSectionHeaderSummary = Seating.GetSeatingEnabledSummaryText();
		UpdateDisplaySectionHeaderSummary();

		// When seating is turned off, the remembered navigation for the seating config page and
		// the Home tab is cleared.
		if (!Seating.SeatingEnabled)
		{
			_pagesViewModel.ClearNavigationForPage(XPageViewType.ConfigSeating);
			_pagesViewModel.ClearNavigationForTab(Views.Main.NavBar.AppNavBarTab.Home);
		}
	}

	private void UpdateDisplaySectionHeaderSummary()
	{
		// The summary is empty while seating is disabled, whatever the display setting.
		DisplaySectionHeaderSummary = !Seating.SeatingEnabled ? "" : SeatDisplaySettingText(Seating.SeatDisplaySetting);
	}

	private static string SeatDisplaySettingText(SeatDisplaySetting setting)
	{
		// Any value not listed maps to an empty summary.
		return setting switch
		{
			SeatDisplaySetting.Off => "Off",
			SeatDisplaySetting.All => "Show all seats",
			SeatDisplaySetting.Recent => "Show recent seats",
			_ => ""
		};
	}

	private void OnSeatingStatusChanged()
	{
		UpdateSummaryHeaderText();
	}


	private void UpdateSummaryHeaderText()
	{
		var status = Seating.SeatingStatus;

		// The singular is used only for a count of exactly 1. For example, 1, 9 and 0 give "1
		// Active Table  -  9 Occupied Seats  -  0 Free Seats".
		SeatingStatsTitleText =
			$"{status.ActiveTableCount} Active Table{(status.ActiveTableCount == 1 ? "" : "s")}  -  " +
			$"{status.SeatedPlayers_Count} Occupied Seat{(status.SeatedPlayers_Count == 1 ? "" : "s")}  -  " +
			$"{status.FreeSeatCount} Free Seat{(status.FreeSeatCount == 1 ? "" : "s")}";
	}

	private void UpdateReservedSeatsListText()
	{
		var reservedSeats = Seating.InitialReservedSeats;
		// A null list and an empty list get the same hint text.
		if (reservedSeats == null || reservedSeats.Count == 0)
		{
			ReservedSeatsListText = "None - use Seating screen to select reserved seats";
		}
		else
		{
			var builder = new System.Text.StringBuilder();
			foreach (var seat in reservedSeats)
			{
				// A separator goes before every seat except the first, so seats A and B give "A,
				// B". Each seat uses TableIndexFormat, which is why a format change rebuilds this
				// text.
				if (builder.Length > 0)
				{
					builder.Append(", ");
				}
				builder.Append(seat.ToString(Seating.TableIndexFormat));
			}
			ReservedSeatsListText = builder.ToString();
		}
	}
}
