/*
 * Presents the player database as two panes: a list on the left (40%) and a details area on the
 * right (60%). The details area holds an upgrade prompt, a "Select a Player" hint and a player
 * editor. The list's selection is bound to this page's SelectedPlayer. Each change swaps the hint
 * for the editor and refreshes the enabled state of the buttons, and the same refresh reruns when
 * the model's subscription level changes. The button bar offers delete, add and settings. Delete
 * refuses players who have counts in the current tournament and asks for confirmation, and add
 * stops at the configured maximum.
 */
using System;
using System.Collections.Concurrent;



using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using BrameVan.BlindsAreUp.ViewModels;

using System.Drawing;


namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class PlayerDatabasePage : BaseNavPage
    {
        private PlayerDatabase _playerDatabase;
        private PlayerListView _playerListView;
        private XTableLayoutView _detailsLayout;
        private XTextView _txtNoSelectionMessage;
        private PlayerEditView _playerEditView;

        private XView _btnDelete;
        private XView _btnAdd;


        public PlayerDatabasePage(XPageViewType viewType, XPagesViewModel controlsViewModel) : base(viewType, controlsViewModel)
        {
            base.Title = "Player Database";


            // The list view, delete and add all work on this same database instance.
            _playerDatabase = BlindsModel.PlayerDatabase;

            // Both views must exist before the layout below places them, and _playerEditView must
            // exist before the SelectedPlayer handler first runs.
            CreatePlayerListView();

            CreateDetailsLayout();

            var layout = new XTableLayoutView();
            layout.SetCellView(0, 0, _playerListView);
            layout.SetCellView(0, 1, _detailsLayout);
            layout.SetColumnWidths(40, 60);

            this.ContentView = layout;

            // Links the list's SelectedPlayer property to this page's SelectedPlayer, so picking a
            // row drives the details pane.
            Bind(_playerListView, "SelectedPlayer", this, "SelectedPlayer");
            // Runs once now with no selection, so the hint starts visible and the editor hidden.
            BindAndRunNow("SelectedPlayer", OnSelectedPlayerChanged);

            // UpdateEnabledStates uses _btnDelete and _btnAdd, so it relies on
            // InitButtonBarButtons having created them before it runs.
            BindAndRunNow(BlindsModel, "UserSubscriptionLevel", UpdateEnabledStates);
        }

        public Player SelectedPlayer
        {
            // A null default means no player is selected, which shows the hint and disables
            // delete.
            get => Get<Player>(null);
            set => Set(value);
        }



        private void CreatePlayerListView()
        {
            _playerListView = new PlayerListView(_playerDatabase);
            _playerListView.Borders = new XThickness(0, 0, 1, 0);
        }


        private void CreateDetailsLayout()
        {
            _txtNoSelectionMessage = Theme2.CenterText("\nSelect a Player\n");
            _txtNoSelectionMessage.ForeColor = Color.Gray;

            _playerEditView = new PlayerEditView();
            _playerEditView.WidthFillParent = true;
            _playerEditView.Visible = false;

            // The upgrade button and message are tied to the NoAds subscription level.
            var btnUpgradeButton = NewUpgradeRequiredButton(AppSubscriptionLevel.NoAds, ControlsViewModel);

            string message = $"Upgrade to enable database support for up to {50} or {200} players";
            var upgradeTextView = NewUpgradeRequiredTextBox(AppSubscriptionLevel.NoAds, message);

            _detailsLayout = new XTableLayoutView();
            _detailsLayout.VerticalScrolling = true;
            _detailsLayout.Add(btnUpgradeButton);
            _detailsLayout.Add(upgradeTextView);
            _detailsLayout.Add(_txtNoSelectionMessage);
            // The four views are added in this order, so the upgrade prompt comes before the hint
            // and the editor.
            _detailsLayout.Add(_playerEditView);

            _detailsLayout.SetCellAlignment(btnUpgradeButton, XContentAlignment.MiddleCenter);
        }

        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyNarrowSpace();
            // The reference is kept so UpdateEnabledStates can enable or disable the button later.
            _btnDelete = ButtonBar.AddSmallDeleteButton("Delete\nPlayer", OnDeleteClicked);

            ButtonBar.AddEmptySpace();
            ButtonBar.AddEmptySpace();

            _btnAdd = ButtonBar.AddImageButton("New\nPlayer", "ic_person_add_black_36dp.png", OnAddPlayerClicked, -1);
            _btnAdd.Padding = new XThickness(6, 0, 0, 0);

            ButtonBar.AddEmptySpace();

            ButtonBar.AddSettingsButton( () => {
                ControlsViewModel.NavigateTo(XPageViewType.PlayerDatabaseSettings);
            } );

            ButtonBarUseNoSpace = true;
        }


        public override void OnAppearing()
        {
            base.OnAppearing();

            // Refilters the list each time the page is shown again, for example after returning
            // from the settings page opened by the settings button.
            _playerListView.ReapplyFilters();
        }

        private void OnSelectedPlayerChanged()
        {
            // Suspending layout batches the editor and visibility changes into one layout pass.
            SuspendLayout();

            _playerEditView.Player = SelectedPlayer;

            // Exactly one of the hint and the editor is visible at any time.
            _txtNoSelectionMessage.Visible = (SelectedPlayer == null);
            _playerEditView.Visible        = (SelectedPlayer != null);

            ResumeLayout();

            // Delete depends on there being a selection, so enabled states are recomputed after
            // each change.
            UpdateEnabledStates();
        }

        private void UpdateEnabledStates()
        {
            // Delete needs both the add/remove feature and a selected player; add needs only the
            // feature.
            _btnDelete.Enabled = (AppConfig.UserHasFeatureAddRemovePlayersInDatabase && (SelectedPlayer != null));
            _btnAdd.Enabled    = (AppConfig.UserHasFeatureAddRemovePlayersInDatabase);

            _playerEditView.UpdateEnableEditing();
        }


        private async void OnDeleteClicked()
        {
            var player = SelectedPlayer;
            // If nothing is selected, the assert logs and returns false, and the handler stops.
            if (!XLog.AssertNotNull(player, nameof(player), nameof(OnDeleteClicked))) return;

            // check if player is in current tourney
            var playerStatus = BlindsModel.GameStatus.GetPlayerStatus(player);
            // A player with no status, or with a status that has no counts, can still be deleted.
            if (playerStatus != null && playerStatus.HasAnyCounts)
            {
                await XMessageBox.ShowMessageAsync($"Cannot delete '{player.DisplayName}'.\nPlayer is in current Tournament.", "Delete Player", XMessageBoxButtons.Ok);
                return;
            }


            bool resp = await XMessageBox.ShowMessageAsync($"Delete '{player.DisplayName}'?", "Delete Player", XMessageBoxButtons.OkCancel);
            if (resp == true)
            {
                // Deletion only happens after the user presses OK, which makes resp true.
                _playerDatabase.DeletePlayer(player);
                XPlatform.NotificationMessage("Player Deleted");
            }
        }

        private async void OnAddPlayerClicked()
        {
            int maxPlayers = AppConfig.GetMaxDatabasePlayers();

            // For example, with a limit of 50 and 50 players stored, the add is refused.
            if ( _playerDatabase.Players.Count >= maxPlayers)
            {
                string message = $"Maximum number of players in database reached ({maxPlayers}).";
                // Only limits below 200 get the upgrade hint appended to the message.
                if (maxPlayers < 200)
                {
                    message += $"\n\nUpgrade now to add more players.";
                }

                await XMessageBox.ShowMessageAsync(message, "Add Player", XMessageBoxButtons.Ok);
                return;
            }


            // Setting the selection triggers OnSelectedPlayerChanged, which shows the editor, so
            // FocusNickname then targets a visible view.
            this.SelectedPlayer = _playerDatabase.AddNewPlayer();

            _playerEditView.FocusNickname();

            XPlatform.NotificationMessage("New Player Added");
        }
    }

}
