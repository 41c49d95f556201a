/*
 * Shows the payout list with one row per paid place. When database tracking has recorded the
 * finisher for a place, that row shows the player's display name beside the amount. The
 * constructor binds to the prize array, the name format and players remaining, and subscribes to
 * the entries collection and finished-player events, all leading to UpdateDelayed. Update clears
 * its player subscriptions and re-adds one for each finisher it shows, so a later name edit also
 * refreshes the list. Alignment, font scale and column weights all switch on whether any row shows
 * a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PayoutCalculator.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib.Drawing;
using XLib;

//============================================================ 

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    //============================================================ 
    public class PrizesAndPlayersSideComp : SidebarComponent
    {
        //--------------------------------------------------------
        // PrizesAndPlayersSideComp
        //--------------------------------------------------------

        public PrizesAndPlayersSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.PrizesAndPlayers, controlsViewModel)
        {
            _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            _gameStatus = _blindsModel.GameStatus;
            _sidebarModel = _blindsModel.SidebarModel;

            //-------------------------
            // _prizeListTable
            
            _prizeListTable = new XAutoSizeTextTable();
            _prizeListTable.Padding = new XThickness(0, 3, 0, 3);

            // Caps the auto-sized text at ten times the default font size.
            _prizeListTable.MaxFontSize = XFont.DefaultFont.Size * 10;

            SetCellView(0, 0, _prizeListTable);

            //-------------------------
            // Listen for changes to the formula to update the list
            
            Bind(_payoutCalculatorModel, nameof(_payoutCalculatorModel.PrizeArray), UpdateDelayed, true);
            Bind(_sidebarModel, nameof(_sidebarModel.PlayerNameFormat), UpdateDelayed, true);

            // The collection-change arguments are ignored; any change to the entries triggers a
            // full rebuild.
            _gameStatus.PlayerEntries.CollectionChanged += (s, e) =>
            {
                UpdateDelayed();
            };
            _gameStatus.FinishedPlayersChanged += UpdateDelayed;

            Bind(_gameStatus, nameof(_gameStatus.PlayersRemaining), UpdateDelayed, true);
        }

        //--------------------------------------------------------
        // Update
        //--------------------------------------------------------
        protected override void Update()
        {
            // A null prize array returns early, leaving the table and LineCount as the previous
            // Update left them.
            var prizes = _payoutCalculatorModel.PrizeArray;

            if (prizes == null)
                return;

            var numberOfRows = prizes.Length;
            SuspendLayout();

            // Subscriptions from the last rebuild are dropped first, so only finishers shown after
            // this rebuild keep triggering updates.
            StopWatchingPlayers();

            _prizeListTable.SetTableSize(numberOfRows, 2);

            var playersArePaid = false;
            for (int i = 0; i < numberOfRows; i++)
            {
                // Row i shows place i+1, so row 0 is first place, as ordinal text from the theme.
                var position = Theme.ToOrdinalText(i + 1);
                var amountText = _payoutCalculatorModel.FormatMoneyAmount(prizes[i]);
                // The finisher lookup runs only when tracking uses the database; otherwise every
                // row gets null and shows just the amount.
                var finishedPlayerEntry = _blindsModel.PlayerTrackingUsesDatabase ? _gameStatus.GetFinishedPlayerEntry(i + 1) : null;
                if (finishedPlayerEntry == null)
                {
                    _prizeListTable.SetCellText(i, 0, position, false);
                    // With no finisher, the amount is centered and flagged true like value cells
                    // elsewhere.
                    _prizeListTable.SetCellText(i, 1, amountText, XContentAlignment.MiddleCenter, true);
                }
                else
                {
                    var playerName = finishedPlayerEntry.PlayerStatus.GetDisplayName(_sidebarModel.PlayerNameFormat);

                    _prizeListTable.SetCellText(i, 0, position, false);
                    // With a finisher, the cell reads name, three spaces, then amount,
                    // right-aligned with the flag false.
                    _prizeListTable.SetCellText(i, 1, playerName + "   " + amountText, XContentAlignment.MiddleRight, false);
                    // A single finisher switches the layout of every row in the two passes below.
                    playersArePaid = true;
                    StartWatchingPlayer(finishedPlayerEntry.PlayerStatus.GetPlayer());
                }
            }

            for (int i = 0; i < numberOfRows; i++)
            {
                // This second pass runs after all rows are known, because alignment and scale
                // depend on whether any row holds a name.
                _prizeListTable.SetCellAlignment(i, 0, playersArePaid ? XContentAlignment.MiddleLeft : XContentAlignment.MiddleCenter);
                _prizeListTable.SetCellFontScale(i, 0, (playersArePaid ? 0.75f : 0.5f));
            }

            if (!playersArePaid)
            {
                // Weights of 2 and 4 give the place column one third of the width. With names
                // shown, weights of 1 and 4 shrink it to one fifth, leaving room for name and
                // amount.
                _prizeListTable.SetColumnWeight(0, 2f);
                _prizeListTable.SetColumnWeight(1, 4f);
            }
            else
            {
                _prizeListTable.SetColumnWeight(0, 1f);
                _prizeListTable.SetColumnWeight(1, 4f);
            }

            ResumeLayout();

            // LineCount grows by 1.5 lines per place, truncated, plus 2: 3 places give (int)4.5 +
            // 2 = 6, and 5 places give 7 + 2 = 9.
            LineCount = (int)(numberOfRows * 1.5f) + 2;
        }

        //--------------------------------------------------------
        // OnComponentClicked
        //--------------------------------------------------------
        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();

            _controlsViewModel.NavigateTo(XPageViewType.MoneyAndPrizes, canGoForward: true);
            _blindsModel.FullScreen = false;
            return true;
        }

        #region Listen for changes to player results

        //--------------------------------------------------------
        // StartWatchingPlayer
        //--------------------------------------------------------
        private void StartWatchingPlayer(Player player)
        {
            // A null player is reported through the assert and then skipped.
            if (!XLog.AssertNotNull(player, nameof(player)))
                return;

            // make sure we don't add more than 1
            player.PropertyChanged -= Player_PropertyChanged;
            player.PropertyChanged += Player_PropertyChanged;

            // The list holds each player once, so StopWatchingPlayers unsubscribes each one once.
            if (!_watchingPlayers.Contains(player))
                _watchingPlayers.Add(player);
        }

        //--------------------------------------------------------
        // StopWatchingPlayers
        //--------------------------------------------------------
        private void StopWatchingPlayers()
        {
            // Failures while unsubscribing are logged instead of thrown, so Update carries on with
            // the rebuild.
            try
            {
                foreach(var player in _watchingPlayers)
                    player.PropertyChanged -= Player_PropertyChanged;

                _watchingPlayers.Clear();
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
        }
        //--------------------------------------------------------
        // Player_PropertyChanged
        //--------------------------------------------------------
        private void Player_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only name fields trigger a rebuild, since they feed the display name shown in the
            // list.
            switch (e.PropertyName)
            {
                case nameof(Player.Nickname):
                case nameof(Player.FirstName):
                case nameof(Player.LastName):
                    UpdateDelayed();
                    break;
            }
        }

        #endregion

        #region Fields

        private PayoutCalculatorModel _payoutCalculatorModel;
        private XAutoSizeTextTable _prizeListTable;
        /// <summary>
        /// Players this component is currently subscribed to; StopWatchingPlayers empties it and
        /// Update refills it.
        /// </summary>
        private List<Player> _watchingPlayers = new List<Player>();

        #endregion
    }

    //============================================================ 
}
