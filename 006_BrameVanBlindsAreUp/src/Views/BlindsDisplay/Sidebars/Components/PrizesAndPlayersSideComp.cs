/*
 * Shows the payout table in the sidebar, one row per prize with its ordinal and amount. When
 * player tracking uses the database, each row also names the player who finished in that place.
 * Changes to prizes, name format, player entries, finished players, remaining players and ordinal
 * wording all call UpdateDelayed, and Update then rebuilds the whole table. Each rebuild drops the
 * old player subscriptions and subscribes to every shown player, so renaming one refreshes the
 * table. Clicking opens the money and prizes page and leaves full screen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public class PrizesAndPlayersSideComp : SidebarComponent
    {
        XPayoutCalculatorModel _payoutCalculatorModel;
        GameStatusModel _gameStatus;
        SidebarModel _sidebarModel;

        XAutoSizeTextTable _prizeListTable;
        /// <summary>
        /// Players whose PropertyChanged this component is subscribed to; emptied and refilled on
        /// every Update.
        /// </summary>
        List<Player> _watchingPlayers = new List<Player>();

        [Preserve]
        public PrizesAndPlayersSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.PrizesAndPlayers, controlsViewModel)
        {
            _payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            _gameStatus = _blindsModel.GameStatus;
            _sidebarModel = _blindsModel.SidebarModel;

            _prizeListTable = new XAutoSizeTextTable();
            _prizeListTable.Padding = new XThickness(0, 3, 0, 3);
            // Caps the auto-sized text at ten times the default font size.
            _prizeListTable.MaxFontSize = XFont.DefaultFont.Size * 10;
            SetCellView(0, 0, _prizeListTable);

            BindAndRunNow(_payoutCalculatorModel, "PrizeArray", UpdateDelayed);
            BindAndRunNow(_sidebarModel, "PlayerNameFormat", UpdateDelayed);
            // An anonymous delegate is used because CollectionChanged passes arguments that
            // UpdateDelayed does not take.
            _gameStatus.PlayerEntries.CollectionChanged += delegate
            {
                UpdateDelayed();
            };
            _gameStatus.FinishedPlayersChanged += UpdateDelayed;
            BindAndRunNow(_gameStatus, "PlayersRemaining", UpdateDelayed);
            LangStrings.Instance.OrdinalsChanged += UpdateDelayed;
        }

        protected override void Update()
        {
            var prizeArray = _payoutCalculatorModel.PrizeArray;

            // With no prize array the table and LineCount are left as they were.
            if ( prizeArray == null )
            {
                return;
            }

            var prizeCount = prizeArray.Length;

            SuspendLayout();

            // Old subscriptions are removed before the loop re-adds them for players still shown,
            // so players no longer listed stop triggering updates.
            StopWatchingPlayers();

            _prizeListTable.SetTableSize(prizeCount, 2);
            var showingPlayers = false;
            for ( var i = 0; i < prizeCount; i++ )
            {
                var ordinalString = Lang.GetOrdinalString(i + 1);
                var moneyString = _payoutCalculatorModel.FormatMoneyAmount(prizeArray[i]);

                // Place i+1 maps row 0 to first place. Without database tracking, every row takes
                // the prize-only layout.
                var playerEntry = _blindsModel.PlayerTrackingUsesDatabase ? _gameStatus.GetFinishedPlayerEntry(i + 1) : null;
                if ( playerEntry == null )
                {
                    _prizeListTable.SetCellText(i, 0, ordinalString, false);
                    _prizeListTable.SetCellText(i, 1, moneyString, XContentAlignment.MiddleCenter, true);
                }
                else
                {
                    var playerNameString = playerEntry.PlayerStatus.GetFormattedDisplayName(_sidebarModel.PlayerNameFormat);
                    _prizeListTable.SetCellText(i, 0, ordinalString, false);
                    // The name and the amount share column 1, right-aligned and separated by three
                    // spaces.
                    _prizeListTable.SetCellText(i, 1, playerNameString + "   " + moneyString, XContentAlignment.MiddleRight, false);
                    showingPlayers = true;
                    StartWatchingPlayer(playerEntry.PlayerStatus.GetPlayer());
                }
            }
            // This second pass is needed because whether any row shows a player is known only
            // after the first loop. All ordinal cells then get the same alignment and scale.
            for ( var i = 0; i < prizeCount; i++ )
            {
                _prizeListTable.SetCellAlignment(i, 0, showingPlayers ? XContentAlignment.MiddleLeft : XContentAlignment.MiddleCenter);
                _prizeListTable.SetCellFontScale(i, 0, showingPlayers ? 0.75f : 0.5f);
            }

            // Without names the ordinal column gets a third of the width (2 of 6). With names it
            // gets a fifth (1 of 5), leaving more room for the name and amount.
            if ( !showingPlayers )
            {
                _prizeListTable.SetColumnWeight(0, 2);
                _prizeListTable.SetColumnWeight(1, 4);
            }
            else
            {
                _prizeListTable.SetColumnWeight(0, 1);
                _prizeListTable.SetColumnWeight(1, 4);
            }
            ResumeLayout();

            // Example: 5 prizes give 7.5, which truncates to 7, plus 2 makes 9 lines.
            LineCount = (int)(prizeCount * 1.5f) + 2;
        }

        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();
            _controlsViewModel.NavigateTo(XPageViewType.MoneyAndPrizes);
            _blindsModel.FullScreen = false;
            return true;
        }

        private void StartWatchingPlayer(Player player)
        {
            if ( !XLog.AssertNotNull(player, "player", "StartWatchingPlayer") )
            {
                return;
            }
            // Removing the handler first keeps one handler per player even if the same player is
            // passed twice.
            player.PropertyChanged -= Player_PropertyChanged;
            player.PropertyChanged += Player_PropertyChanged;
            _watchingPlayers.Add(player);
        }

        private void StopWatchingPlayers()
        {
            // An exception while unsubscribing is logged and swallowed so Update can continue. If
            // it is thrown before Clear, the list keeps its entries.
            try
            {
                foreach ( var player in _watchingPlayers )
                {
                    player.PropertyChanged -= Player_PropertyChanged;
                }
                _watchingPlayers.Clear();
            }
            catch ( System.Exception e )
            {
                XLog.Error(e);
            }
        }

        private void Player_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the name fields feed the displayed name, so other property changes do not
            // rebuild the table.
            switch ( e.PropertyName )
            {
                case "Nickname":
                case "FirstName":
                case "LastName":
                    UpdateDelayed();
                    break;
            }
        }
    }
}
