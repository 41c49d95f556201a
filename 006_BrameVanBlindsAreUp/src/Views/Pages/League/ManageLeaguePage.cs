/*
 * Lets the user rename a league and manage its seasons, which are shown as a list kept in reverse
 * date order. Selection is synced both ways: picking a list item sets the page model's
 * SelectedSeason, and a change to SelectedSeason schedules a delayed sync back to the list. The
 * _loading flag marks page-model operations and syncs in progress. List events raised meanwhile
 * are ignored, and a pending sync retries until the flag clears and the list has items.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.League
{
	public class ManageLeaguePage : BaseNavPage
	{
		private readonly ManageLeaguePageModel _pageModel;
		private XTableLayoutView _pageLayout;
		private XListView _listView;
		private XListViewAdapter<SeasonData> _listViewAdapter;
		/// <summary>
		/// True while a season add, a delete or a selection sync is in progress;
		/// OnListSelectedItemChanged ignores list changes and SyncListSelectionNow postpones itself
		/// while it is set.
		/// </summary>
		private bool _loading = false;
		/// <summary>
		/// Created on the first SyncListSelection call and reused for every later one.
		/// </summary>
		private XDelayedTask _delayedSelectListItem;

		public ManageLeaguePage(XPageViewType pageType, XPagesViewModel viewModel)
			: base(pageType, viewModel)
		{
			_pageModel = viewModel.ManageLeaguePageModel;

			Title = "Manage League";

			_pageLayout = new XTableLayoutView();

			AddSection_LeagueName();
			AddSection_Seasons();

			ContentView = _pageLayout;
		}

		protected override void InitButtonBarButtons()
		{
			var vm = ControlsViewModel.ManageLeaguePageModel;

			ButtonBar.AddEmptyNarrowSpace();

			ButtonBar.AddSmallDeleteButton("Delete\nSeason", OnDeleteSeasonAsync)
				.BindToSource("Enabled", vm, nameof(vm.CanDeleteSeason));

			ButtonBar.AddEmptySpace();

			ButtonBar.AddCreateItemButton("New\nSeason", OnAddNewSeasonAsync);

			ButtonBar.AddEmptyNarrowSpace();
			
			var checkmarkButton = ButtonBar.AddImageButton("Set As\nCurrent Season", "", vm.SetSelectedSeasonAsCurrent);
			checkmarkButton.Padding = new XThickness(3, 0);
			checkmarkButton.BindEnabledTo(vm, nameof(vm.CanSetAsCurrentSeason));
		}

		
		public override async void OnAppearing()
		{
			base.OnAppearing();

			// No selection means the list has not been synced yet, so the current league is loaded
			// and a selection sync scheduled; otherwise the existing items are re-sorted with
			// ItemComparison.
			if (null == _listViewAdapter.SelectedItem)
			{
				await _pageModel.ShowCurrentLeague();
				SyncListSelection();
			}
			else
			{
				_listViewAdapter.Sort();
			}
		}

		private void AddSection_LeagueName()
		{
			// Appends after any existing rows; the edit box goes on the next row.
			var row = _pageLayout.RowCount;

			_pageLayout.SetCellView(row, 0, Theme2.Heading("League Name"));
			_pageLayout.SetRowHeight(row, -1f);
			
			var editBox = Theme2.EditBox(_pageModel, nameof(_pageModel.EditLeagueName));
			editBox.BindToSource("Enabled", _pageModel, nameof(_pageModel.EditingEnabled));

			row++;
			_pageLayout.SetCellView(row, 0, editBox);
			_pageLayout.SetRowHeight(row, -1f);
		}

		private void AddSection_Seasons()
		{
			var row = _pageLayout.RowCount;

			_pageLayout.SetCellView(row, 0, Theme2.Heading("Seasons"));
			_pageLayout.SetRowHeight(row, -1f);

			_listView = new XListView();
			_listView.Margins = new XThickness(12, 0);
			_listView.SpaceBetweenItems= 3;

			// Runs immediately, so _listView must already exist; OnCurrentSeasonChanged then walks
			// its child views, which are still empty at this point.
			BindAndRunNow(_pageModel.LeagueManager, nameof(_pageModel.LeagueManager.CurrentSeason),
				OnCurrentSeasonChanged);

			_listViewAdapter = new XListViewAdapter<SeasonData>(_pageModel.EditSeasons, _listView,
				(season) =>
					new SeasonsItemView(season, () =>
					{
						// Each item's action opens that season for editing through the page model.
						_pageModel.OnEditSeason(season);
					})
				);
			_listViewAdapter.KeepListViewSorted = true;
			_listViewAdapter.ItemComparison = SeasonData.CompareReverseDateOrder;
			_listViewAdapter.SelectedItemChanged += OnListSelectedItemChanged;
			
			Bind(_pageModel, nameof(_pageModel.SelectedSeason), SyncListSelection);

			row++;
			_pageLayout.SetCellView(row, 0, _listView);
			_pageLayout.SetRowHeight(row, -2f);
		}

		private void OnListSelectedItemChanged()
		{
			// Ignores changes raised while an operation or sync runs, and ignores null selections,
			// so the page model keeps its last season when the list clears; the flag is also held
			// during the assignment so changes it triggers are ignored.
			if(_loading) return;
			if (null != _listViewAdapter.SelectedItem)
			{
				_loading = true;
				_pageModel.SelectedSeason = _listViewAdapter.SelectedItem;
				_loading = false;
			}
		}

		private async void OnDeleteSeasonAsync()
		{
			var season = _pageModel.SelectedSeason;
			if (!XLog.AssertNotNull(season, "season", "OnDeleteSeasonAsync")) return;

			var league = season.ParentLeague;
			if (!XLog.AssertNotNull(league, "league", "OnDeleteSeasonAsync")) return;

			// Example: a league with one season shows the error and deletes nothing.
			if (!XLog.Assert(league.Seasons.Count >= 2, "OnDeleteSeasonAsync", "OnDeleteSeasonAsync"))
			{
				await XMessageBox.ShowMessageAsync("The league must contain at least one season!", "Error", XMessageBoxButtons.Ok);
				return;
			}

			if (await XMessageBox.ShowMessageAsync($"Are you sure you want to delete '{season.SeasonName}'?", "Delete Season", XMessageBoxButtons.YesNo))
			{
				// Held during the delete so list selection changes it causes are not pushed back
				// into the page model.
				_loading = true;
				await _pageModel.DeleteSeasonAsync(season);
				_loading = false;
			}

			// Runs whether or not the user confirmed the delete.
			SyncListSelection();
		}

		private async void OnAddNewSeasonAsync()
		{
			_loading = true;
			await _pageModel.AddNewSeasonAsync();
			_loading = false;

			SyncListSelection();
		}

		private void SyncListSelection()
		{
			_delayedSelectListItem ??= new XDelayedTask(SyncListSelectionNow, 100, true, true);
			_delayedSelectListItem.Start();
		}

		private async void SyncListSelectionNow()
		{
			// Busy or not yet populated: restart the delay and try again later rather than
			// selecting into an empty list.
			if (_loading || _listView.ChildViewCount == 0)
			{
				_delayedSelectListItem?.Start();
				return;
			}

			_loading = true;
			XLog.AssertOnUIThread("SyncListSelectionNow");
			if (_listViewAdapter.SelectedItem != _pageModel.SelectedSeason)
			{
				// Waits for the adapter to finish syncing its items so the season being selected
				// already has a list item.
				await _listViewAdapter.WaitForSyncToFinish();
				_listViewAdapter.SelectedItem = _pageModel.SelectedSeason;
			}
			_loading = false;
		}


		private void OnCurrentSeasonChanged()
		{
			UpdateListItemsInfo();
		}


		private void UpdateListItemsInfo()
		{
			// Every child view is cast to SeasonsItemView, so the list must hold only views built
			// by the adapter's factory.
			foreach (var v in _listView.ChildViews)
			{
				((SeasonsItemView)v).UpdateInfo();
			}
		}
	}
}
