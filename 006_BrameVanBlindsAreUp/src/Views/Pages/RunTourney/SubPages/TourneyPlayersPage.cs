/*
 * Lets the user choose players from the player database to add to, or undo from, the running
 * tourney. Callers store a pending operation through the static ConfigureForAdd or
 * ConfigureForUndo before the page appears. OnAppearing applies it with DoConfiguration, which
 * hands the list and the action button to the operation's Action and copies the operation into
 * _configuredForTrackingOp. Selection changes let the Action update the button, and a click runs
 * the add or undo, going back on success. OnDisappearing clears the pending operation, so a later
 * visit with no new Configure call shows plain database mode.
 */
using System;
using BrameVan.BlindsAreUp.Models.Players;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Players;
using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney.SubPages
{
	public class TourneyPlayersPage : XPageBaseView
	{
		#region Fields, Constructor

		/// <summary>
		/// Static, so it can be set before the page appears and is shared by every instance; the
		/// instance field holds the operation that was actually applied.
		/// </summary>
		private static PlayerTrackingOp?	_needConfigureForTrackingOp;
		private PlayerTrackingOp?			_configuredForTrackingOp;
		private PlayerGameStatus			_gameStatus;

		private XButton						_btnSelectTrackingMode;
		private XButton						_btnDoAction;

		private XTableLayoutView			_filterBarLayout;
		private PlayerListView				_playerListView;
		private PlayerEntryView				_playerEntryView;
		private XTableLayoutView			_playerListAndDetailsLayout;
		private XTableLayoutView			_pageLayout;


		public TourneyPlayersPage(XPagesViewModel controlsViewModel) : base("TourneyPlayersPage", controlsViewModel)
		{
			Title = "Tournament Players";

			// With the players feature off, the constructor stops after setting the title and
			// every view field stays null.
			if (!XLog.Assert(App.EnablePlayersFeature))
				return;

			_gameStatus			= BlindsModel.GameStatus;

			_filterBarLayout	= new XTableLayoutView();

			_playerListView		= new PlayerListView(controlsViewModel.BlindsModel.PlayerDatabase, true);
			_playerEntryView	= new PlayerEntryView();

			_playerListAndDetailsLayout	= new XTableLayoutView();
			_playerListAndDetailsLayout.SetCellView(col: 0, row: 0, view: _playerListView);
			_playerListAndDetailsLayout.SetCellView(col: 1, row: 0, view: _playerEntryView);
			_playerListAndDetailsLayout.SetColumnWidths(40, 60);
			
			_pageLayout		= new XTableLayoutView();
			_pageLayout.SetCellView(col: 0, row: 0, view: _filterBarLayout);
			_pageLayout.SetCellView(col: 0, row: 1, view: _playerListAndDetailsLayout);
			_pageLayout.SetRowHeights(-1, -2);

			// The list's selected player feeds the entry view, and a change there reaches
			// OnPlayerSelectionChanged; in multi-select, ticks reach it through the collection
			// event below.
			Bind(_playerListView, "SelectedPlayer", _playerEntryView, "Player");
			Bind(_playerEntryView, "Player", OnPlayerSelectionChanged);

			_playerListView.MultiSelectedPlayers.CollectionChanged += (s, e) => OnPlayerSelectionChanged();

			ContentView = _pageLayout;
		}

		protected override void InitButtonBarButtons()
		{
			_btnSelectTrackingMode = ButtonBar.AddImageButton("Player Tracking Mode:\nUse Player Database", "Images.PlayersInTourney.png", ControlsViewModel.ShowPlayerTrackingModeDialog);
			_btnSelectTrackingMode.Padding		= new XThickness(0, 0);
			_btnSelectTrackingMode.ImagePadding	= new XThickness(6, 0);
			_btnSelectTrackingMode.Visible = true;
			_btnSelectTrackingMode.GoneWhenNotVisible = true;
			ButtonBar.SetButtonWidth(_btnSelectTrackingMode, -1);
			ButtonBar.AddEmptyButtonSpace();

			_btnDoAction = ButtonBar.AddImageButton("Add Player\nto Tourney", null, OnActionButtonClicked);
			_btnDoAction.Visible = false;
			_btnDoAction.Enabled = false;
			_btnDoAction.GoneWhenNotVisible = true;
			_btnDoAction.BoldFont = true;
			ButtonBar.SetButtonWidth(_btnDoAction, -1);
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			base.OnFirstAppearanceBackgroundThread();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			SuspendLayout();
			// The selection is cleared before the configuration is applied.
			_playerListView.ClearSelection();
			DoConfiguration();
			ResumeLayout();
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			
			_playerListView.SelectedPlayer = null;
			ClearNeedConfiguration();
		}

		#endregion

		#region Configure

		public static void ClearNeedConfiguration()
		{
			_needConfigureForTrackingOp = null;
		}

		public static void ConfigureForAdd(PlayerTrackingValue playerTrackingValue)
		{
			_needConfigureForTrackingOp = new PlayerTrackingOp(true, playerTrackingValue);
		}

		public static void ConfigureForUndo(PlayerTrackingValue playerTrackingValue)
		{
			_needConfigureForTrackingOp = new PlayerTrackingOp(false, playerTrackingValue);
		}

		private void DoConfiguration()
		{
			// With no pending operation, the page shows the tracking-mode label and clears the
			// action configuration.
			if (_needConfigureForTrackingOp == null)
			{
				_btnSelectTrackingMode.Text = "Player Tracking Mode:\nUse Player Database";
				PlayerTrackingAction.ClearConfiguration(_playerListView, _btnDoAction);
				_playerEntryView.NoSelectionMessage = "Select a Player";

				_configuredForTrackingOp = null;
			}
			else
			{
				_btnSelectTrackingMode.Text = "";

				if (_needConfigureForTrackingOp.Value.Add)
				{
					_needConfigureForTrackingOp.Value.Action.ConfigureForAdd(_playerListView, _btnDoAction);
				}
				else
				{
					_needConfigureForTrackingOp.Value.Action.ConfigureForUndo(_playerListView, _btnDoAction);
				}

				// MultiSelectEnabled is read only after the Action's configure call, so the hint
				// follows any mode that call set.
				if (_playerListView.MultiSelectEnabled)
				{
					_playerEntryView.NoSelectionMessage = "Select a Single Player\nor\nTick Multiple Players";
				}
				else
				{
					_playerEntryView.NoSelectionMessage = "Select a Player";
				}

				// This copy keeps the operation for selection changes and clicks even after the
				// static value is cleared.
				_configuredForTrackingOp = _needConfigureForTrackingOp;
			}
		}

		private void OnPlayerSelectionChanged()
		{
			// Before any operation has been applied, or in plain database mode, selection changes
			// leave the action button alone.
			if (_configuredForTrackingOp == null)
				return;

			if (_configuredForTrackingOp.Value.Add)
			{
				_configuredForTrackingOp.Value.Action.UpdateActionButtonForAdd(_playerListView, _btnDoAction);
			}
			else
			{
				_configuredForTrackingOp.Value.Action.UpdateActionButtonForUndo(_playerListView, _btnDoAction);
			}
		}

		private void OnActionButtonClicked()
		{
			if (!XLog.AssertNotNull(_configuredForTrackingOp, "_configuredForTrackingOp"))
				return;

			// In single-select, a player must be showing in the entry view before the action
			// runs; in multi-select, ticked players may stand in for it.
			if (!_playerListView.MultiSelectEnabled && !XLog.AssertNotNull(_playerEntryView.Player, "Player"))
				return;

			if (_configuredForTrackingOp.Value.Add)
			{
				if (_configuredForTrackingOp.Value.Action.DoActionAdd(_playerListView, _gameStatus))
				{
					ControlsViewModel.NavigateBack();
					return;
				}
			}
			else
			{
				if (_configuredForTrackingOp.Value.Action.DoActionUndo(_playerListView, _gameStatus))
				{
					ControlsViewModel.NavigateBack();
					return;
				}
			}

			XMessageBox.ShowMessage("Failed to perform action for one or more players.");
		}

		#endregion
	}
}
