/*
 * Builds and maintains the grid of player-tracking tiles on the tournament control panel. The
 * constructor caches the blinds, payout-calculator, stack-size and game-status models, then
 * creates a TourneyControlTile for each of seven tracking types and routes all their add and undo
 * clicks to AddAction and UndoAction. Those handlers either change the count locally and record a
 * PlayerTrackingOp on the game status, or open the tourney players page when tracking uses the
 * database. Model flags that decide which tiles appear schedule UpdatePanelLayout through a
 * delayed task, which clears the grid and places the visible tiles again.
 */
using System;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel
{
    public partial class TourneyControlPanel : XTableLayoutView
    {
        public TourneyControlPanel(XPagesViewModel controlsViewModel)
        {
            _controlsViewModel   = controlsViewModel;
            _blindsModel = _controlsViewModel.BlindsModel;
            _payCalc     = _blindsModel.PayoutCalculatorModel;
            _stackSizes  = _blindsModel.StackSizes;
            _gameStatus  = _blindsModel.GameStatus;

            PaddingAll = 1;
            WidthFillParent = true;

            CreateTiles();
            UpdatePanelLayout();

            // The first layout above runs at once; later rebuilds caused by model changes go
            // through this delayed task via UpdatePanelLayoutDelayed.
            _delayedPanelLayout = new XDelayedTask(UpdatePanelLayout, 50, true);
            // UpdatePanelLayout reads AppConfig when deciding whether the early-birds tile
            // appears, so a subscription change schedules a rebuild.
            AppConfig.SubscriptionLevel.Changed += UpdatePanelLayoutDelayed;
            Bind (_blindsModel, nameof(_blindsModel.PlayerTrackingMode), OnPlayerTrackingModeChanged, true);
            OnPlayerTrackingModeChanged();
        }

        private void CreateTiles()
        {
            // Create the tiles
            _tilePlayers     = new TourneyControlTile(PlayerTrackingType.Player,    _gameStatus);
            _tileRebuys      = new TourneyControlTile(PlayerTrackingType.Rebuy,     _gameStatus);
            _tileAddOns      = new TourneyControlTile(PlayerTrackingType.AddOn,     _gameStatus);
            _tileBounties    = new TourneyControlTile(PlayerTrackingType.Bounty,    _gameStatus);
            _tileEarlyBirds  = new TourneyControlTile(PlayerTrackingType.EarlyBird, _gameStatus);
            _tileExtras      = new TourneyControlTile(PlayerTrackingType.Extra,     _gameStatus);
            _tileKnockouts   = new TourneyControlTile(PlayerTrackingType.Knockout,  _gameStatus);

            // Configure the 'add/undo' actions
            _tilePlayers   .SetAddUndoActions(AddAction, UndoAction);
            _tileRebuys    .SetAddUndoActions(AddAction, UndoAction);
            _tileAddOns    .SetAddUndoActions(AddAction, UndoAction);
            _tileBounties  .SetAddUndoActions(AddAction, UndoAction);
            _tileEarlyBirds.SetAddUndoActions(AddAction, UndoAction);
            _tileExtras    .SetAddUndoActions(AddAction, UndoAction);
            _tileKnockouts .SetAddUndoActions(AddAction, UndoAction);

            // Knockouts uses AddAction like the other tiles, so only its button label changes to a
            // minus; the recorded operation is still an add of type Knockout.
            _tileKnockouts.ShowAsMinus();
            _tileKnockouts.ShowMaxValue = false; // Max applies to bounty, but all knockouts don't turn into bounty. So hide maximum

            // Bind the tilesto the calc
            _payCalc.Bind(nameof(_payCalc.BountiesLinkToBuyIns),  UpdateBountiesLinkedMessage, false);
            _payCalc.Bind(nameof(_payCalc.BountiesLinkToRebuys),  UpdateBountiesLinkedMessage, false);
            _payCalc.Bind(nameof(_payCalc.BountiesLinkToAddOns),  UpdateBountiesLinkedMessage, false);
            // Flags that decide which tiles are visible schedule a full rebuild, while the bounty
            // link flags above only change the bounties tile.
            _payCalc.Bind(nameof(_payCalc.ShowTournamentView),    UpdatePanelLayoutDelayed,    false);

            _stackSizes.Bind(nameof(_stackSizes.RebuysAvailable),    UpdatePanelLayoutDelayed, false);
            _stackSizes.Bind(nameof(_stackSizes.AddOnsAvailable),    UpdatePanelLayoutDelayed, false);
            _stackSizes.Bind(nameof(_stackSizes.EarlyBirdsAvailable),UpdatePanelLayoutDelayed, false);

            _payCalc.Bind(nameof(_payCalc.ShowBounties),    UpdatePanelLayoutDelayed, false);
            _payCalc.Bind(nameof(_payCalc.ShowExtras),      UpdatePanelLayoutDelayed, false);

        }

        /// <summary>
        /// Switches the bounties tile between normal and linked mode. A non-empty
        /// BountiesLinkedString means bounties follow other counts, so the add button and maximum
        /// are hidden and the undo cell shows the linked list instead. SuspendLayout and
        /// ResumeLayout stop the three property changes from each relaying out the tile.
        /// </summary>
        private void UpdateBountiesLinkedMessage()
        {
            _tileBounties.SuspendLayout();

            string message = _payCalc.BountiesLinkedString;
            if (message.Length == 0)
            {
                _tileBounties.ShowAddButton    = true;
                _tileBounties.UndoMessageText  = "";
                _tileBounties.ShowMaxValue     = true;
            }
            else
            {
                _tileBounties.ShowAddButton    = false;
                // Leading and trailing spaces and commas are stripped, so ", Buy-ins, Rebuys,"
                // becomes "Linked to:" followed by a line break and "Buy-ins, Rebuys".
                message = "Linked to:\n" + message.Trim(' ', ',');
                _tileBounties.UndoMessageText  = message;
                _tileBounties.ShowMaxValue     = false;
            }

            _tileBounties.ResumeLayout();
        }

        private void OnPlayerTrackingModeChanged()
        {
        }

        /// <summary>
        /// Shared add handler for all seven tiles. It is async void because it may await the
        /// tracking-mode dialog. After that it either bumps the tile locally and records the
        /// operation, or opens the players page set up for this tracking type.
        /// </summary>
        private async void AddAction(TourneyControlTile tourneyControlTile)
        {
            // If this is the first player, and the player tracking mode is not set, the we need to ask the user

            if (_payCalc.Players == 0 && tourneyControlTile.CurrentValue == 0 && _blindsModel.AskForPlayerTrackingMode)
            {
                // Awaited, so the database check below runs only after the dialog closes.
                await _controlsViewModel.ShowPlayerTrackingModeDialogAsync(false);
            }

            // If we're not using the database then we just do the action

            if (!_blindsModel.PlayerTrackingUsesDatabase)
            {
                // The count is capped at MaxValue. With a max of 10 and a current value of 10, the
                // tile keeps 10 but still flashes and records the add operation.
                int value = tourneyControlTile.CurrentValue + 1;
                if (value <= tourneyControlTile.MaxValue)
                    tourneyControlTile.CurrentValue = value;
                tourneyControlTile.FlashBackcolor();
                _gameStatus.DoAction(new PlayerTrackingOp(add:true, playerTrackingType: tourneyControlTile.PlayerTrackingType));

            }
            else
            {
                // In database mode no count changes here; the players page is configured for an
                // add of this type and shown at once.
                _controlsViewModel.TourneyPlayersPageModel.NeedConfigureForAdd(tourneyControlTile.PlayerTrackingType);
                _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, changePageNow: true);

            }
        }

        /// <summary>
        /// Mirrors AddAction for the undo button, without the tracking-mode prompt; local counts
        /// never go below zero.
        /// </summary>
        private void UndoAction(TourneyControlTile tourneyControlTile)
        {
            if (!_blindsModel.PlayerTrackingUsesDatabase)
            {
                int value = tourneyControlTile.CurrentValue - 1;
                if (value >= 0)
                    tourneyControlTile.CurrentValue = value;
                tourneyControlTile.FlashBackcolor();
                _gameStatus.DoAction(new PlayerTrackingOp(add: false, playerTrackingType: tourneyControlTile.PlayerTrackingType));
            }
            else
            {
                _controlsViewModel.TourneyPlayersPageModel.NeedConfigureForUndo(tourneyControlTile.PlayerTrackingType);
                _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage, changePageNow: true);

            }
        }

        private void UpdatePanelLayoutDelayed()
        {
            _delayedPanelLayout.Start();
        }


        /// <summary>
        /// Rebuilds the grid from scratch. Players is always first and Knockouts last. In
        /// tournament view, early birds, bounties and extras fill the first row before rebuys and
        /// add-ons. In cash view only early birds may sit between them. NextCell reads
        /// _showTileCount to choose between two and three columns.
        /// </summary>
        private void UpdatePanelLayout()
        {
            XLog.AssertOnUIThread();

            this.SuspendLayout();

            Clear();
            
            int row       = 0;
            int col       = 0;
            int tileCount = 0;
            // Starts at 2 for the Players and Knockouts tiles, which appear in every layout.
            _showTileCount  = 2;

            SetCellView(row, col, _tilePlayers);
            NextCell (ref row, ref col);
            tileCount++;

            if (_payCalc.ShowTournamentView)
            {
                bool showRebuys   = _stackSizes.RebuysAvailable;
                bool showAddons   = _stackSizes.AddOnsAvailable;
                bool showBounties = _payCalc.ShowBounties;
                bool showBirds    = _stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
                bool showExtras   = _payCalc.ShowExtras;
                bool hadExtra     = false;

                if (showRebuys)
                    _showTileCount++;
                if (showAddons)
                    _showTileCount++;
                if (showBounties)
                    _showTileCount++;
                if (showBirds)
                    _showTileCount++;
                if (showExtras)
                    _showTileCount++;

                // Example with early birds, bounties and rebuys (five tiles, three columns):
                // Players at (0,0), Early birds at (0,1), Bounties at (0,2), Rebuys at (1,0), then
                // Knockouts is moved to (1,2).
                if (showBirds)                            SetCellAndAdvance (ref row, ref col, _tileEarlyBirds, ref tileCount);
                if (showBounties)                         SetCellAndAdvance (ref row, ref col, _tileBounties,   ref tileCount);
                // Extras goes here only while the first row still has room; otherwise hadExtra
                // stays false and it is placed after add-ons.
                if (showExtras  && row == 0)
                {
                    /* on first row */                    SetCellAndAdvance (ref row, ref col, _tileExtras,     ref tileCount);
                    hadExtra = true;
                }

                // Rebuys, add-ons and late extras then start at column 0 of a new row instead of
                // filling the rest of the current one.
                if (_showTileCount > 3 && tileCount == 2)
                    NextLine                 (ref row,           ref col);

                if (showRebuys)                           SetCellAndAdvance (ref row, ref col, _tileRebuys,     ref tileCount);
                if (showAddons)                           SetCellAndAdvance (ref row, ref col, _tileAddOns,     ref tileCount);
                if (showExtras  && !hadExtra)             SetCellAndAdvance (ref row, ref col, _tileExtras,     ref tileCount);

                // In a three-column grid, Knockouts is pinned to the rightmost column of the
                // current row, even if cells before it stay empty.
                if (ColumnCount == 3)
                    col = 2;
            }
            else
            {
                // Cash game UI
                bool showBirds = _stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
                // Cash view with early birds: Players at (0,0), Early birds at (0,1), Knockouts at
                // (0,2). Without early birds, Knockouts sits at (0,1).
                if (showBirds)
                    _showTileCount++;
                if (showBirds)
                    SetCellAndAdvance (ref row, ref col, _tileEarlyBirds, ref tileCount);
            }
            

            SetCellView(row,col, _tileKnockouts);
            tileCount++;

            SetAllColumnWidths(1);
            // Re-applies the bounties linked state, so that tile is correct after every rebuild
            // even when no link flag changed.
            UpdateBountiesLinkedMessage();
            // The panel's row and column count may have changed, so the grandparent view is asked
            // to lay out again.
            Parent?.Parent?.RequiresLayout();
            this.ResumeLayout();
        }

        private void SetCellAndAdvance(ref int row, ref int col, TourneyControlTile tile, ref int tileCount)
        {
            SetCellView(row, col, tile);
            NextCell(ref row, ref col);
            tileCount++;
        }

        private void NextCell(ref int row, ref int col)
        {
            // Exactly four tiles make a 2x2 grid (columns 0 and 1); any other count wraps after
            // column 2, giving three columns.
            int maxColumn = (_showTileCount == 4) ? 1 : 2;

            if (col < maxColumn)
                col++;
            else
            {
                row++;
                col = 0;
            }
        }

        private void NextLine(ref int row, ref int col)
        {
            row++;
            col = 0;
        }


    }
}
