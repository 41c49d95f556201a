/*
 * Lets the user rename the current league and manage its seasons: select, add, delete, open season
 * settings and make one current. ShowCurrentLeague waits for the league manager, then copies the
 * league name and seasons into the editable properties while _loading is set, so those assignments
 * are not written back. After that, OnPropertyChanged applies name edits to the league and
 * schedules a delayed save, and selection changes recompute CanDeleteSeason and
 * CanSetAsCurrentSeason. The league's season collection and LeagueManager.CurrentSeason are
 * watched so the list and selection follow changes made elsewhere.
 */
using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.League;

public class ManageLeaguePageModel : BasePageModel
{
	#region Private Fields

	private readonly XPagesViewModel _pagesViewModel;

	/// <summary>
	/// True only while ShowCurrentLeague fills the properties, so OnPropertyChanged returns before
	/// renaming or saving the league.
	/// </summary>
	private bool _loading;

	private LeagueData _league;

	#endregion

	#region Constructor + Initialise

	public ManageLeaguePageModel(XPagesViewModel pagesViewModel)
	{
		_pagesViewModel = pagesViewModel;

		LeagueManager = pagesViewModel.LeagueManager;

		// Initialise state before start binding...
		EditingEnabled = false;
		CanDeleteSeason = false;

		// EditSeasons is still empty here, so a first run of OnCurrentSeasonChanged sets
		// SelectedSeason to null, and both flags stay false because SelectedSeason is null.
		BindAndRunNow(LeagueManager, nameof(LeagueManager.CurrentSeason), OnCurrentSeasonChanged);
	}

	#endregion

	#region Can Edit

	public bool EditingEnabled
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion

	#region League

	public readonly LeagueManager LeagueManager;

	public string EditLeagueName
	{
		get => GetString("");
		set => Set(value);
	}

	#endregion

	#region Seasons

	public readonly XCollection<SeasonData> EditSeasons = new XCollection<SeasonData>();

	public SeasonData SelectedSeason
	{
		get => Get<SeasonData>(null);
		set => Set(value);
	}

	public bool CanDeleteSeason
	{
		get => GetBool(false);
		set => Set(value);
	}

	public bool CanSetAsCurrentSeason
	{
		get => GetBool(false);
		set => Set(value);
	}

	#endregion

	#region Commands

	/// <summary>
	///    Must be called after DataManager is properly initialised. Can be called more than once if DataManager reloads.
	/// </summary>
	public async Task ShowCurrentLeague()
	{
		// Unhook events from old league data...
		if (_league != null)
			_league.Seasons.CollectionChanged -= Seasons_CollectionChanged;

		EditingEnabled = false;
		// Editing stays disabled while loading; canEdit becomes false only when there is no
		// current league, and it is applied at the end.
		var canEdit = true;

		// CurrentLeague is read only after the manager has finished initialising.
		await LeagueManager.WaitForInitialiseToFinishAsync();

		_loading = true;

		_league = LeagueManager.CurrentLeague;

		if (XLog.AssertNotNull(_league, "CurrentLeague", "ShowCurrentLeague"))
		{
			EditLeagueName = _league.LeagueName;
			// With _loading set, these assignments do not reach the switch in OnPropertyChanged,
			// so the league is not renamed and nothing is saved.
			SelectedSeason = null;
			EditSeasons.ReplaceAll(_league.Seasons.SafeCopy());
			SelectedSeason = LeagueManager.CurrentSeason;
		}
		else
		{
			EditLeagueName = "";
			EditSeasons.Clear();
			SelectedSeason = null;
			canEdit = false;
		}

		// Hook league seasons changed events...
		if (_league != null)
			_league.Seasons.CollectionChanged += Seasons_CollectionChanged;

		_loading = false;
		EditingEnabled = canEdit;
	}

	public void SetSelectedSeasonAsCurrent()
	{
		LeagueManager.SetCurrentSeason(SelectedSeason);
	}

	#endregion

	#region Events

	private void OnCurrentSeasonChanged()
	{
		var currentSeason = LeagueManager.CurrentSeason;
		// A current season that is not in the edited list, including null, leaves nothing
		// selected.
		if (!EditSeasons.Contains(currentSeason))
			SelectedSeason = null;
		else
			SelectedSeason = currentSeason;

		UpdateCanDeleteSeason();
		UpdateCanSetAsCurrentSeason();
	}

	/// <summary>
	/// The whole list is rebuilt from the league on any change, whatever the event arguments say.
	/// </summary>
	private void Seasons_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => 
		EditSeasons.ReplaceAll(_league.Seasons.SafeCopy());

	protected override void OnPropertyChanged(string propertyName)
	{
		base.OnPropertyChanged(propertyName);

		if (_loading)
			return;

		var saveShow = false;

		// Without both a current league and a current season, edits are not applied and selection
		// changes do not recompute the flags.
		if (!XLog.AssertNotNull(LeagueManager.CurrentLeague, "CurrentLeague", "OnPropertyChanged"))
			return;

		if (!XLog.AssertNotNull(LeagueManager.CurrentSeason, "CurrentSeason", "OnPropertyChanged"))
			return;

		switch (propertyName)
		{
			case nameof(EditLeagueName):
				LeagueManager.CurrentLeague.LeagueName = EditLeagueName;
				saveShow = true;
				break;

			case nameof(SelectedSeason):
				UpdateCanDeleteSeason();
				UpdateCanSetAsCurrentSeason();
				break;
		}

		if (saveShow)
			LeagueManager.SaveCurrentLeagueAndSeasonsDelayed();
	}

	private void UpdateCanDeleteSeason()
	{
		// Example: with three seasons, selecting a non-current one gives true; selecting the
		// current one, or having only one season, gives false.
		CanDeleteSeason = SelectedSeason != null && LeagueManager.CurrentLeague.Seasons.Count > 1 && SelectedSeason.SeasonId != LeagueManager.CurrentSeason.SeasonId;
	}

	private void UpdateCanSetAsCurrentSeason()
	{
		// True only when a season is selected and it is not already current.
		CanSetAsCurrentSeason = SelectedSeason != null && LeagueManager.CurrentSeason != null && SelectedSeason.SeasonId != LeagueManager.CurrentSeason.SeasonId;
	}

	/// <summary>
	/// Editing is re-enabled afterwards even when the delete throws; the error is logged, not
	/// rethrown.
	/// </summary>
	public async Task DeleteSeasonAsync(SeasonData deleteSeason)
	{
		try
		{
			EditingEnabled = false;
			
			await LeagueManager.DeleteSeasonFromCurrentLeagueAsync(deleteSeason);
			
			// Selection moves to whatever the manager reports as current after the delete.
			SelectedSeason = LeagueManager.CurrentSeason;
		}
		catch (Exception e)
		{
			XLog.Error(e);
		}

		EditingEnabled = true;
	}

	public async Task AddNewSeasonAsync()
	{
		EditingEnabled = false;

		try
		{
			var okay = await LeagueManager.CheckCanAddSeason();
			// If adding is refused, editing is re-enabled and nothing is selected.
			if (!okay)
			{
				EditingEnabled = true;
				return;
			}

			var newSeason = await LeagueManager.AddNewSeasonAsync();
			SelectedSeason = newSeason;
		}
		catch (Exception e)
		{
			XLog.Error(e);
		}

		EditingEnabled = true;
	}

	public void OnEditSeason(SeasonData season)
	{
		if (!XLog.AssertArgumentNotNull(season, "season", "OnEditSeason"))
			return;

		// The season is handed to the settings page model before navigating, so that page opens on
		// it.
		_pagesViewModel.SeasonSettingsPageModel.Season = season;
		_pagesViewModel.NavigateTo(XPageViewType.SeasonSettings);
	}

	#endregion
}
