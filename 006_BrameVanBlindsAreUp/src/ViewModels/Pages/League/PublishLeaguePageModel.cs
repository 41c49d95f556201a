/*
 * Shows one publish card for each PublishSeasonData of the league manager's current season. When
 * CurrentSeason changes, the CollectionChanged subscription moves from the old season's list to
 * the new one and the cards are rebuilt. Any change to that list clears the old card view models
 * and replaces them with new ones wired to the shared commands of the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.PublishLeague.ViewModels;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.League;

public class PublishLeaguePageModel : PublishCommonPageModel
{
	#region Private Fields

	private SeasonData _season;

	#endregion

	#region Public Fields + Properties

	public readonly XCollection<PublishSeasonCardViewModel> PublishSeasonCardViewModels = new XCollection<PublishSeasonCardViewModel>();
	public readonly PublishDetailsPageModel PublishDetailsPageModel;

	#endregion

	#region Constructor + Initialise

	public PublishLeaguePageModel(XPagesViewModel pagesViewModel)
		: base(pagesViewModel)
	{
		PublishDetailsPageModel = new PublishDetailsPageModel(pagesViewModel);

		BindAndRunNow(LeagueManager, nameof(LeagueManager.CurrentSeason), OnCurrentSeasonChanged);
	}
	
	#endregion

	#region Commands

	public async Task WaitForInitAsync()
	{
		await PublishLeagueModel.WaitForInitAsync();
	}

	#endregion

	#region Events

	private void OnCurrentSeasonChanged()
	{
		// Unsubscribes the previous season, so its list changes no longer rebuild these cards.
		if (_season != null)
			_season.PublishSeasonDataList.CollectionChanged -= PublishSeasonDataList_CollectionChanged;

		_season = LeagueManager.CurrentSeason;

		if (_season != null)
			_season.PublishSeasonDataList.CollectionChanged += PublishSeasonDataList_CollectionChanged;

		// Null arguments rebuild the cards straight away for the new season.
		PublishSeasonDataList_CollectionChanged(null, null);
	}

	private void PublishSeasonDataList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		foreach (var viewModel in PublishSeasonCardViewModels)
			viewModel.Clear();

		var viewModels = new List<PublishSeasonCardViewModel>();

		// With no current season, the card list is emptied.
		if (_season != null)
		{
			foreach (var publishSeasonData in _season.PublishSeasonDataList)
			{
				// Each card gets the shared commands as delegates, so card actions run the same
				// code as the details page.
				var viewModel = new PublishSeasonCardViewModel(null)
				{
					PublishSeasonData         = publishSeasonData,
					RequestNavigateToDetailsPage = OnNavigateToDetailsPage,
					RequestPreview              = OnPreview,
					RequestPublish              = OnPublish,
					RequestUpdate            = OnUpdate,
					RequestOpen              = OnOpenPublishedFile
				};

				viewModels.Add(viewModel);
			}
		}

		PublishSeasonCardViewModels.ReplaceAll(viewModels);
	}

	#endregion
}
