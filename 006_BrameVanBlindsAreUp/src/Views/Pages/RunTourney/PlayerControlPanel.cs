/*
 * Builds the run-tourney panel of counter tiles for players, rebuys, add-ons, bounties, early
 * birds, extras and knockouts, and arranges them in a grid of two or three columns. The
 * constructor reads the models from the view model, creates and binds the tiles, then lays the
 * panel out once directly. Later model and subscription changes go through a delayed task that
 * restarts on each call, so a burst of changes ends in a single relayout. When the players feature
 * is on, add and undo clicks either change a tile's count directly or, when player tracking uses
 * the database, open the players page set up for that value.
 */
using System;

using XLib;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney
{
    public partial class PlayerControlPanel : XTableLayoutView
    {

        public PlayerControlPanel(XPagesViewModel controlsViewModel)
		{
            _controlsViewModel = controlsViewModel;

            _blindsModel = _controlsViewModel.BlindsModel;
            _payCalc = _blindsModel.PayoutCalculatorModel;
            _stackSizes = _blindsModel.StackSizes;
            _gameStatus = _blindsModel.GameStatus;

            this.PaddingAll = 1;
            this.WidthFillParent = true;

            // The tiles must exist before the first layout, which places them in cells and
            // refreshes the bounties tile.
            CreateTiles();

            UpdatePanelLayout();

            // UpdatePanelLayoutDelayed starts this task, so the task has to be set before any
            // bound property or subscription change calls that method.
            _delayedPanelLayout = new XDelayedTask(UpdatePanelLayout, 50, true);

            App.SubscriptionLevel.Changed += UpdatePanelLayoutDelayed;

            if (App.EnablePlayersFeature)
            {
                this.Bind(_blindsModel, nameof(_blindsModel.UsePlayerTrackingWithDatabase), OnPlayerTrackingModeChanged);
                OnPlayerTrackingModeChanged();
            }
        }


        private void CreateTiles()
        {

            _tilePlayers = new PlayerControlTile(PlayerTrackingValue.Player, _gameStatus);
            _tileRebuys = new PlayerControlTile(PlayerTrackingValue.Rebuy, _gameStatus);
            _tileAddOns = new PlayerControlTile(PlayerTrackingValue.AddOn, _gameStatus);
            _tileBounties = new PlayerControlTile(PlayerTrackingValue.Bounty, _gameStatus);
            _tileEarlyBirds = new PlayerControlTile(PlayerTrackingValue.EarlyBird, _gameStatus);
            _tileExtras = new PlayerControlTile(PlayerTrackingValue.Extra, _gameStatus);
            _tileKnockouts = new PlayerControlTile(PlayerTrackingValue.Knockout, _gameStatus);

            // Add and undo handlers are wired only with the players feature on; otherwise the
            // tiles are created without handlers set here.
            if (App.EnablePlayersFeature)
            {
                _tilePlayers.SetAddUndoActions(AddAction, UndoAction);
                _tileRebuys.SetAddUndoActions(AddAction, UndoAction);
                _tileAddOns.SetAddUndoActions(AddAction, UndoAction);
                _tileBounties.SetAddUndoActions(AddAction, UndoAction);
                _tileEarlyBirds.SetAddUndoActions(AddAction, UndoAction);
                _tileExtras.SetAddUndoActions(AddAction, UndoAction);
                _tileKnockouts.SetAddUndoActions(AddAction, UndoAction);
            }



            // The knockouts tile is shown in minus form and without a maximum, and the layout
            // always places it last.
            _tileKnockouts.ShowAsMinus();
            _tileKnockouts.ShowMaxValue = false;  // no point, it can be more than the number of players!


            // Bind to payout model properties
            // ATM we only notify on changes that modify module controll visibility:
            _payCalc.Bind(nameof(_payCalc.BountiesLinkToBuyIns), UpdateBountiesLinkedMessage);
            _payCalc.Bind(nameof(_payCalc.BountiesLinkToRebuys), UpdateBountiesLinkedMessage);
            _payCalc.Bind(nameof(_payCalc.BountiesLinkToAddOns), UpdateBountiesLinkedMessage);
            // Every flag that affects layout goes to the delayed relayout rather than straight to
            // UpdatePanelLayout, so several flags changing together rebuild the grid only once.
            _payCalc.Bind(nameof(_payCalc.ShowTournamentView), UpdatePanelLayoutDelayed);

            // Bind to chip stack model properties
            _stackSizes.Bind(nameof(_stackSizes.RebuysAvailable), UpdatePanelLayoutDelayed);
            _stackSizes.Bind(nameof(_stackSizes.AddOnsAvailable), UpdatePanelLayoutDelayed);
            _stackSizes.Bind(nameof(_stackSizes.EarlyBirdsAvailable), UpdatePanelLayoutDelayed);

            _payCalc.Bind(nameof(_payCalc.ShowBounties), UpdatePanelLayoutDelayed);
            _payCalc.Bind(nameof(_payCalc.ShowExtras), UpdatePanelLayoutDelayed);

        }

        /// <summary>
        /// An empty linked string means bounties have no link, so the add button and maximum are
        /// shown. Otherwise add is hidden and the undo message lists the links, with leading and
        /// trailing spaces and commas trimmed, e.g. " Buy-ins, Rebuys, " becomes "Buy-ins, Rebuys".
        /// This also runs at the end of every full layout.
        /// </summary>
        private void UpdateBountiesLinkedMessage()
        {
            _tileBounties.SuspendLayout();
            string linkedStr = _payCalc.BountiesLinkedString;

            if (linkedStr.Length == 0)
            {
                _tileBounties.ShowAddButton = true;
                _tileBounties.UndoMessageText = "";
                _tileBounties.ShowMaxValue = true;  // only for add
            }
            else
            {
                _tileBounties.ShowAddButton = false;
                _tileBounties.UndoMessageText = "Linked to:\n" + linkedStr.Trim(new char[] { ' ', ',' });
                _tileBounties.ShowMaxValue = false;
            }
            _tileBounties.ResumeLayout();
        }


        private void OnPlayerTrackingModeChanged()
        {
        }



        /// <summary>
        /// The tracking-mode dialog is offered only on the very first add (no players and this tile
        /// at zero) and only when the model asks for it. The mode check comes after the await, so
        /// it reads the value as it stands once the dialog is done.
        /// </summary>
        async void AddAction(PlayerControlTile playerControlTile)
        {
            if (_payCalc.Players == 0 && playerControlTile.CurrentValue == 0 && _blindsModel.AskForPlayerTrackingMode)
                await _controlsViewModel.ShowPlayerTrackingModeDialogAsync(false);

            if (_blindsModel.UsePlayerTrackingWithDatabase == false)
            {
                int val = playerControlTile.CurrentValue + 1;
                // The count is capped at MaxValue: at 9 of 10 the tile goes to 10, and at 10 of 10
                // it stays at 10, but the tile still flashes.
                if (val <= playerControlTile.MaxValue)
                    playerControlTile.CurrentValue = val;

                playerControlTile.FlashBackcolor();
            }
            else
            {
                // In database mode, counting is left to the players page, which is configured for
                // this tile's value before navigating to it.
                TourneyPlayersPage.ConfigureForAdd(playerControlTile.PlayerTrackingValue);
                _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, true);
            }
        }

        void UndoAction(PlayerControlTile playerControlTile)
        {
            if (_blindsModel.UsePlayerTrackingWithDatabase == false)
            {
                int val = playerControlTile.CurrentValue - 1;
                // The count is floored at zero: from 1 it goes to 0, and from 0 it stays 0 but
                // still flashes.
                if (val >= 0)
                    playerControlTile.CurrentValue = val;

                playerControlTile.FlashBackcolor();
            }
            else
            {
                TourneyPlayersPage.ConfigureForUndo(playerControlTile.PlayerTrackingValue);
                _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, true);
            }

        }


        private void UpdatePanelLayoutDelayed()
        {
            _delayedPanelLayout.Start();  // reset the delay
        }

		/// <summary>
		/// Rebuilds the grid from scratch, with players first, knockouts last and, in between, the
		/// tiles the payout and stack models enable. _showTileCount starts at 2 for players and
		/// knockouts and grows by one for each enabled tile; NextCell reads it to use two columns
		/// for exactly four tiles and three otherwise.
		/// </summary>
		private void UpdatePanelLayout()
		{
            XLog.AssertOnUIThread();

            this.SuspendLayout();


            this.Clear();

            int row = 0;
            int col = 0;
            int tileCount = 0;

            // We're going to parent the controls
            _showTileCount = 2;
            this.SetCellView(row, col, _tilePlayers);
            NextCell(ref row, ref col);

            tileCount++;

            if (_payCalc.ShowTournamentView)
            {
                // Early birds are part of the tourney group but we might not want to show it
                bool showRebuys = _stackSizes.RebuysAvailable;
                bool showAddOns = _stackSizes.AddOnsAvailable;
                bool showBounties = _payCalc.ShowBounties;
                bool showEarlyBirds = _stackSizes.EarlyBirdsAvailable && App.UserHasFeatureEarlyBirds;
                bool showExtras = _payCalc.ShowExtras;
                bool extrasShown = false;

                // All counts are added before the next tile is placed, because NextCell depends on
                // the final _showTileCount.
                if (showRebuys)
                    _showTileCount++;
                if (showAddOns)
                    _showTileCount++;
                if (showBounties)
                    _showTileCount++;
                if (showEarlyBirds)
                    _showTileCount++;
                if (showExtras)
                    _showTileCount++;

                if (showEarlyBirds)
                    SetCellAndAdvance(ref row, ref col, _tileEarlyBirds, ref tileCount);


                if (showBounties)
                    SetCellAndAdvance(ref row, ref col, _tileBounties, ref tileCount);

                if (showExtras && row == 0)  // only on first line
                {
                    SetCellAndAdvance(ref row, ref col, _tileExtras, ref tileCount);
                    extrasShown = true;
                }

                // Example: players, bounties, rebuys and add-ons make five tiles with tileCount 2
                // here. The third cell of row 0 is left empty, and rebuys, add-ons and knockouts
                // fill row 1.
                if (_showTileCount > 4 && tileCount == 2)  // if room, adds will be on the first line, so we just need an end of line
                    NextLine(ref row, ref col);

                if (showRebuys)
                    SetCellAndAdvance(ref row, ref col, _tileRebuys, ref tileCount);

                if (showAddOns)
                    SetCellAndAdvance(ref row, ref col, _tileAddOns, ref tileCount);

                // Extras that did not fit on the first row go after add-ons.
                if (showExtras && !extrasShown)
                    SetCellAndAdvance(ref row, ref col, _tileExtras, ref tileCount);

                // With four tiles NextCell wraps after column 1, giving a 2x2 grid. When the table
                // reports three columns, knockouts are pushed to column 2 of the current row,
                // which can leave a gap before them.
                if (ColumnCount == 3)
                    col = 2;   // knockouts go in the third column
            }
            else
            {
                // Outside tournament view only early birds can join players and knockouts, so the
                // grid is a single row of two or three tiles.
                bool showEarlyBirds = _stackSizes.EarlyBirdsAvailable && App.UserHasFeatureEarlyBirds;

                if (showEarlyBirds)
                    _showTileCount++;

                if (showEarlyBirds)
                    SetCellAndAdvance(ref row, ref col, _tileEarlyBirds, ref tileCount);
            }

            SetCellView(row, col, _tileKnockouts);
            tileCount++;

            SetAllColumnWidths(1.0f);

            UpdateBountiesLinkedMessage();

            // The grandparent is asked to lay out again, since the number of rows can differ
            // between layouts.
            Parent?.Parent?.RequiresLayout();
            this.ResumeLayout();
            }


        /// <summary>
        /// tileCount is used only by the line-break check in UpdatePanelLayout.
        /// </summary>
        void SetCellAndAdvance(ref int row, ref int col, PlayerControlTile tile, ref int tileCount)
        {
            SetCellView(row, col, tile);
            NextCell(ref row, ref col);
            tileCount++;
        }


        /// <summary>
        /// NextCell moves right, or wraps to column 0 of the next row once maxCol is reached; e.g.
        /// with five tiles maxCol is 2, so (0,2) goes to (1,0).
        /// </summary>
        void NextCell(ref int row, ref int col)
        {
            int maxCol = _showTileCount == 4? 1 : 2;  // 4 tiles is 2 cols

            if (col < maxCol)
                col++;
            else
            {
                row++;
                col = 0;
            }
        }


        /// <summary>
        /// NextLine forces a wrap regardless of column, leaving the rest of the row empty.
        /// </summary>
        void NextLine(ref int row, ref int col)
        {
            row++;
            col = 0;
        }
    }
}
