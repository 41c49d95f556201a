/*
 * Hosts a three-tab editor for one game's results (Summary, Game and Results), all built on the
 * shared EditGameResultsPageModel. The selected tab index drives two bound handlers:
 * OnSelectedTabChanged refreshes that tab's content, and UpdateButtons swaps the button bar
 * between a Delete Game button and the entry-editing buttons. The enabled states of the entry
 * buttons also follow page-model flags. Button actions either prompt and call the page model or
 * hand off to the Results tab, and leaving the page ends the edit session on the page model.
 */
using System;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Views.PageViews;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.League
{
	public class EditGameResultsPage : BaseNavPage
	{
		private readonly EditGameResultsPageModel _pageModel;
		private XTabbedPageView _tabbedPageView;
		private TourneyStatusSummaryView _tourneyStatusSummaryView;
		private EditGameResultsSetupTab _editGameResultsSetupTab;
		private EditGameResultsPlayersTab _editGameResultsPlayersTab;
		/// <summary>
		/// Separate data object shown by the summary view; UpdateGameSummary refills it from the
		/// page model's current game whenever the Summary tab is selected.
		/// </summary>
		private GameHistoryData _summaryGameHistoryData;
		/// <summary>
		/// These buttons are created by InitButtonBarButtons; the constructor assigns their click
		/// actions, so they must already be set when its body runs.
		/// </summary>
		private XCustomButton2 _btnDeleteGame;
		private XCustomButton2 _btnDeleteEntry;
		private XCustomButton2 _btnAddEntry;
		private XCustomButton2 _btnAddRebuy;

		private bool SummaryTabSelected
		{
			get => _tabbedPageView.SelectedTabIndex == 0;
			// The assigned value is ignored: setting this property to true or false selects tab 0,
			// and the two properties below behave the same for tabs 1 and 2.
			set => _tabbedPageView.SelectedTabIndex = 0;
		}

		private bool SetupTabSelected
		{
			get => _tabbedPageView.SelectedTabIndex == 1;
			set => _tabbedPageView.SelectedTabIndex = 1;
		}
		
		private bool PlayersTabSelected
		{
			get => _tabbedPageView.SelectedTabIndex == 2;
			set => _tabbedPageView.SelectedTabIndex = 2;
		}

		private bool ShowDeleteGameButton => SummaryTabSelected || SetupTabSelected;

		private bool ShowEditEntriesButtons => PlayersTabSelected;

		public EditGameResultsPage(XPageViewType pageType, XPagesViewModel viewModel)
			: base(pageType, viewModel)
		{
			_pageModel = viewModel.EditGameResultsPageModel;

			BindAndRunNow(_pageModel, "PageTitle", () =>
			{
				Title = _pageModel.PageTitle;
			});

			// Must run before the AddPage calls, which take the views it creates.
			CreateTabViews();

			_tabbedPageView = new XTabbedPageView(XDirection4Way.Up);
			_tabbedPageView.AddPage("Summary", _tourneyStatusSummaryView);
			_tabbedPageView.AddPage("Game", _editGameResultsSetupTab);
			_tabbedPageView.AddPage("Results", _editGameResultsPlayersTab);

			// Both handlers run on each tab change, while a change to any of the four page-model
			// flags below only refreshes the buttons.
			Bind(_tabbedPageView, "SelectedTabIndex", OnSelectedTabChanged);
			Bind(_tabbedPageView, "SelectedTabIndex", UpdateButtons);
			Bind(_pageModel, "PlayerActionsEnabled", UpdateButtons);
			Bind(_pageModel, "CanDeletePlayerEntry", UpdateButtons);
			Bind(_pageModel, "SupportAddRebuy", UpdateButtons);
			Bind(_pageModel, "CanAddRebuy", UpdateButtons);

			// Run once now so the bar matches the initial tab before any change notification
			// arrives.
			UpdateButtons();

			_btnDeleteGame.ClickAction = OnDeleteGameClicked;
			_btnDeleteEntry.ClickAction = OnDeleteEntryClicked;
			_btnAddEntry.ClickAction = async () => await _editGameResultsPlayersTab.OnAddEntryAsync();
			_btnAddRebuy.ClickAction = _editGameResultsPlayersTab.OnAddRebuyAsync;

			ContentView = _tabbedPageView;
		}

		protected override void InitButtonBarButtons()
		{
			ButtonBar.AddEmptyNarrowSpace();
			_btnDeleteEntry = ButtonBar.AddSmallDeleteButton("Delete\nEntry", null);
			ButtonBar.AddEmptySpace();
			_btnAddEntry = ButtonBar.AddCreateItemButton("Add\nEntry", null);
			ButtonBar.AddEmptyNarrowSpace();
			_btnDeleteGame = ButtonBar.AddDeleteButton("Delete\nGame", null);
			_btnAddRebuy = ButtonBar.AddCreateItemButton("Player\nRebuy", null);
			ButtonBar.AddEmptySpace();
		}

		private void UpdateButtons()
		{
			ButtonBar.SuspendLayout();

			// Tabs 0 and 1 show only Delete Game and tab 2 shows the entry buttons; any other
			// index, such as no selection, hides all four.
			if (ShowDeleteGameButton)
			{
				_btnDeleteGame.Visible = true;
				_btnDeleteGame.Enabled = true;
				_btnDeleteEntry.Visible = false;
				_btnAddEntry.Visible = false;
				_btnAddRebuy.Visible = false;
			}
			else if (ShowEditEntriesButtons)
			{
				_btnDeleteGame.Visible = false;

				_btnDeleteEntry.Visible = true;
				// Example: on Results with PlayerActionsEnabled true but CanDeletePlayerEntry
				// false, Delete Entry is visible yet disabled.
				_btnDeleteEntry.Enabled = _pageModel.CanDeletePlayerEntry && _pageModel.PlayerActionsEnabled;

				_btnAddEntry.Visible = true;
				_btnAddEntry.Enabled = _pageModel.PlayerActionsEnabled;

				// Rebuy is hidden entirely when the game does not support it, and only greyed out
				// when it does but CanAddRebuy or PlayerActionsEnabled is false.
				_btnAddRebuy.Visible = _pageModel.SupportAddRebuy;
				_btnAddRebuy.Enabled = _pageModel.CanAddRebuy && _pageModel.PlayerActionsEnabled;
			}
			else
			{
				_btnDeleteGame.Visible = false;
				_btnDeleteEntry.Visible = false;
				_btnAddEntry.Visible = false;
				_btnAddRebuy.Visible = false;
			}
			ButtonBar.ResumeLayout();
		}
		
		private void CreateTabViews()
		{
			_summaryGameHistoryData = new GameHistoryData(null);
			_tourneyStatusSummaryView = new TourneyStatusSummaryView(_summaryGameHistoryData, false);
			_tourneyStatusSummaryView.VerticalScrolling = true;
			_editGameResultsSetupTab = new EditGameResultsSetupTab(_pageModel);
			_editGameResultsPlayersTab = new EditGameResultsPlayersTab(_pageModel);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// A loaded game with no player entries opens on the Results tab; the return leaves the
			// refresh to the SelectedTabIndex binding raised by that tab change instead of also
			// calling OnSelectedTabChanged directly.
			if (_pageModel.GameData != null && _pageModel.GameData.PlayerEntries.Count == 0 && !PlayersTabSelected)
			{
				PlayersTabSelected = true;
				return;
			}
			
			OnSelectedTabChanged();
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			// Runs on every departure from the page, so the page model's edit session is always
			// closed here.
			_pageModel.EndEditingGame();
		}

		private void OnSelectedTabChanged()
		{
			if (SummaryTabSelected)
			{
				UpdateGameSummary();
			}

			if (PlayersTabSelected)
			{
				_pageModel.ShowSelectedPlayerEntry();
			}
		}

		private void UpdateGameSummary()
		{
			_summaryGameHistoryData.ShallowCopyFrom(_pageModel.GameData, true);
			_tourneyStatusSummaryView.Refresh();
		}

		private async void OnDeleteGameClicked()
		{
			var game = _pageModel.GameData;
			if (!XLog.AssertNotNull(game, "game", "OnDeleteGameClicked")) return;
			
			// Disabled during the prompt and the deletion so a second tap cannot start another
			// delete; finally re-enables it whether the user answered No, the delete succeeded or
			// an exception was shown.
			_btnDeleteGame.Enabled = false;
			try
			{
				var date = game.GameStarted.ToLongDateStringWithDayOfWeek();
				var name = game.GameTitle;
				var msg = $"Delete this game from the Season:\n\n{date}\n'{name}'";
				var deleteGame = await XMessageBox.ShowMessageAsync(msg, "Delete Game?", XMessageBoxButtons.YesNo);
				if (deleteGame)
				{
					await _pageModel.DeleteGameFromSeasonAsync();
				}
			}
			catch (Exception err)
			{
				XLog.Error(err);
				await XMessageBox.ShowErrorMessageAsync(err);
			}
			finally
			{
				_btnDeleteGame.Enabled = true;
			}
		}

		private async void OnDeleteEntryClicked()
		{
			await _editGameResultsPlayersTab.OnDeleteEntryAsync();
		}
	}
}
