/*
 * Lays out the player database page: a player list on the left and a details area on the right
 * that shows either a "select a player" hint or an editor for the chosen player. The list's
 * selection is linked to the page's SelectedPlayer property, and every change to that property
 * swaps which of the two is shown. The button bar adds Delete and New buttons. Their enabled
 * states are worked out again whenever the selection or the user's subscription level changes.
 * Adding a player is capped by a limit that depends on the subscription, and deleting is refused
 * for anyone in the current tournament.
 */
using XLib.Views;
using System;
using System.Collections.Generic;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Features.Players.Views;
using DB = BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class PlayerDatabasePage : BaseNavPage
    {
        public PlayerDatabasePage(XPagesViewModel controlsViewModel) : base("PlayerDatabasePage", controlsViewModel)
        {
            Title = "Player Database";

            // Kept in a field because the list view, delete and add all work on this same
            // database.
            _playerDatabase = BlindsModel.PlayerDatabase;
            // -------- Player List ---

            CreatePlayerListView();

            CreateDetailsLayout();

            ContentView = new XTableLayoutView().
                SetCellView(0, 0, _playerListView).
                SetCellView(0, 1, _detailsLayout).
                // Cell 0 (list box) takes 40% of layout and cell 1 (player edit) takes 60%
                SetColumnWidths(40, 60);

            // Links the list view's SelectedPlayer to this page's property of the same name, so
            // picking a row in the list drives OnSelectedPlayerChanged.
            Bind(_playerListView, "SelectedPlayer", this, "SelectedPlayer");
            this.Bind(nameof(SelectedPlayer), OnSelectedPlayerChanged, true);
            this.Bind(BlindsModel, nameof(BlindsModel.UserSubscriptionLevel),
                UpdateEnabledStates, true);
        } // PlayerDatabasePage 

        // ======== SelectedPlayer ========

        public DB.Player SelectedPlayer
        {
            // The name passed here is the key the Bind in the constructor listens on, so renaming
            // one without the other breaks the selection update.
            get { return Get<DB.Player>(null, nameof(SelectedPlayer)); }
            set { Set(value, nameof(SelectedPlayer)); }
        } // SelectedPlayer

        private void CreatePlayerListView()
        {
            _playerListView = new PlayerListView(_playerDatabase);
            _playerListView.Borders = new XLib.Drawing.XThickness(0, 0, 1, 0);
        } // CreatePlayerListView

        // ======== Player Details ========

        // The "Player Detail" (right hand side) contains 2 things; a text message that says 'select a player' from the left side
        // and the PlayerEditView.
        private void CreateDetailsLayout()
        {
            _txtNoSelectionMessage = Theme2.CenterText("\nSelect a Player\n");
            _txtNoSelectionMessage.ForeColor = System.Drawing.Color.Gray;

            _playerEditView = new PlayerEditView()
            {
                WidthFillParent = true
            };

            _playerEditView.Visible = false;
                        
            var btnUpgrade = NewUpgradeRequiredButton(AppSubscriptionLevel.NoAds);
            // Shown only to users below the NoAds level, alongside the upgrade button created
            // above.
            var txtUpgrade = NewUpgradeRequiredTextBox(AppSubscriptionLevel.NoAds, $"Upgrade to unlock database with support for up to {50} or {200} players");

            _detailsLayout = new XTableLayoutView();
            _detailsLayout.VerticalScrolling = true;

            _detailsLayout.Add(btnUpgrade);
            _detailsLayout.Add(txtUpgrade);
            _detailsLayout.Add(_txtNoSelectionMessage);
            _detailsLayout.Add(_playerEditView);
            _detailsLayout.SetCellAlignment(btnUpgrade, XLib.XContentAlignment.MiddleCenter);    
        } // CreateDetailsLayout

        // ======== ButtonBar ========

        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptySpace();

            _btnDelete = ButtonBar.AddSmallDeleteButton("Delete\nPlayer", OnDeleteClicked);

            ButtonBar.AddEmptySpace();
            ButtonBar.AddEmptySpace();

            _btnAdd = ButtonBar.AddCreateItemButton("New\nPlayer", OnAddPlayerClicked);

            ButtonBar.AddEmptySpace();
        } // InitButtonBarButtons

        // ======== Event Handler Methods ========

        private void OnSelectedPlayerChanged()
        {
            // Layout is suspended so that swapping the editor and the hint causes one relayout
            // instead of several.
            SuspendLayout();
            _playerEditView.Player = SelectedPlayer;
            // Exactly one of the hint and the editor is visible at a time: the hint when nothing
            // is selected, the editor otherwise.
            _txtNoSelectionMessage.Visible = SelectedPlayer == null;
            _playerEditView.Visible = SelectedPlayer != null;
            ResumeLayout();
            UpdateEnabledStates();
        } // OnSelectedPlayerChanged

        private async void OnDeleteClicked()
        {
            var player = this.SelectedPlayer;
            // Guards against an empty selection, though UpdateEnabledStates already disables
            // Delete in that case.
            if (!XLog.AssertNotNull(player, nameof(player))) return;

            // If player is in current tourney then they cannot be deleted
            var ps = BlindsModel.GameStatus.GetPlayerStatus(player);
            // A null status means the player is not in the current tournament. A status with any
            // counts blocks deletion and ends the method after the message.
            if (ps != null && ps.HasAnyCounts)
            {
                await XMessageBox.ShowMessageAsync("Cannot delete '" + player.DisplayName + "'.\n" +
                    "Player is in current Tournament.", "Delete Player", XMessageBoxButtons.OK);
                return;
            } // if..

            // Deletion only happens when the user confirms. Cancel leaves the database unchanged.
            if (await XMessageBox.ShowMessageAsync("Delete '" + player.DisplayName + "'?", "Delete Player", XMessageBoxButtons.OKCancel))
            {
                _playerDatabase.DeletePlayer(player);
                XPlatform.NotificationMessage("Player Deleted");
            } // if..
        } // OnDeleteClicked

        private async void OnAddPlayerClicked()
        {
            int maxPlayers = AppConfig.GetMaxDatabasePlayers(BlindsModel.UserSubscriptionLevel);
            if (_playerDatabase.Players.Count >= maxPlayers)
            {
                string msg = $"Maximum number of players in database reached ({maxPlayers}).";
                // The upgrade hint is added only below 200. For example, with a limit of 50 and 50
                // players stored, the user sees the maximum-reached message plus the upgrade line.
                if (maxPlayers < 200) msg += $"\n\nUpgrade now to add more players.";
                await XMessageBox.ShowMessageAsync(msg, "Add Player", XMessageBoxButtons.OK);
                return;
            } // if..

            // Selecting the new player first puts it into the editor and makes the editor visible,
            // so focusing the nickname box on the next line lands on a shown control.
            this.SelectedPlayer = _playerDatabase.AddNewPlayer();
            // Select focus to first edit box
            _playerEditView.FocusNickname();
            XPlatform.NotificationMessage("New Player Added");
        } // OnAddPlayerClicked

        private void UpdateEnabledStates()
        {
            // Delete needs both the edit feature and a selection. Add needs only the feature. This
            // runs on every selection change and every subscription change.
            _btnDelete.Enabled = AppConfig.UserHasFeatureEditPlayerDatabase && SelectedPlayer != null;
            _btnAdd.Enabled = AppConfig.UserHasFeatureEditPlayerDatabase;
            _playerEditView.UpdateEnableEditing();
        } // UpdateEnabledStates
    } // class PlayerDatabasePage
} // namespace
