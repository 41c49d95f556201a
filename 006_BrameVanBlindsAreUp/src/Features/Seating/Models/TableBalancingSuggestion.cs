/*
 * Builds a short list of table balancing suggestions for a tournament's seating and carries out
 * the one the user picks. GetTableBalancingSuggestionsInternal copies per-table player and free
 * seat counts into static fields under a static lock on a worker thread. The Add helpers then read
 * that snapshot in a fixed order: seat unseated players or add a table, move one player, then make
 * a final table or break a table. Each suggestion stores an Action and, for table-specific ones, a
 * TableNum, and DoAction later switches on Action to open the matching dialog or show the table.
 */
namespace BrameVan.BlindsAreUp.Features.Seating.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
    using XLib;

    public class TableBalancingSuggestion
    {
        /// <summary>
        /// Serializes all use of the static snapshot fields below, since every call of
        /// GetTableBalancingSuggestionsInternal shares them.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Set only while one locked computation runs and reset to null afterwards, so the Add
        /// helpers may only be called inside that window.
        /// </summary>
        private static SeatingModel _seating;
        /// <summary>
        /// Player count per table, indexed by table number starting at 1; the move logic skips
        /// entries of -1. It is passed by ref, so the counting call may replace the array between
        /// runs.
        /// </summary>
        private static int[] _tempTablePlayerCounts;
        private static int[] _tempTableFreeSeatCounts;
        private static int _tableCount;
        private static int _minPlayersPerTable;
        private static int _maxPlayersPerTable;
        /// <summary>
        /// Sum of every entry in the free seat array, computed once per run before the Add helpers
        /// read it.
        /// </summary>
        private static int _freeSeatCount;

        /// <summary>
        /// Defaults to true; only move-player suggestions set it to false.
        /// </summary>
        public bool HasNextStep { get; private set; } = true;

        /// <summary>
        /// Private, so instances come only from the New… factory methods below.
        /// </summary>
        private TableBalancingSuggestion() { }

        public TableBalancingAction Action { get; private set; }

        public string Title { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// Stays 0 for the unseated-player and add-table suggestions, which are not tied to one
        /// table.
        /// </summary>
        public int TableNum { get; private set; }

        /// <summary>
        /// Returns the shared empty result when seating is inactive. Otherwise it returns a new
        /// list, which is empty when either count step fails.
        /// </summary>
        public static async Task<IReadOnlyList<TableBalancingSuggestion>> GetTableBalancingSuggestionsInternal(SeatingModel seating)
        {
            if (!seating.SeatingActive)
            {
                return SeatingModel.TableBalancingSuggestionsNone;
            }

            var tableBalancingSuggestions = new List<TableBalancingSuggestion>();

            // The counting and selection run on the thread pool, and the lock keeps two concurrent
            // requests from overwriting each other's snapshot.
            await Task.Run(() =>
            {
                lock (_lock)
                {
                    if (!seating.GetPlayerAndFreeSeatCounts(ref _tempTablePlayerCounts, ref _tempTableFreeSeatCounts, out _tableCount))
                    {
                        return;
                    }

                    // Fills the min and max player counts over the tables, which
                    // AddMovePlayerSuggestion compares.
                    if (!TableBalancingHelpers.GetMinMaxTablePlayerCounts(_tableCount, ref _tempTablePlayerCounts, out _minPlayersPerTable, out _maxPlayersPerTable))
                    {
                        return;
                    }

                    // Must be assigned before the Add calls, which all dereference _seating.
                    _seating = seating;
                    _freeSeatCount = _tempTableFreeSeatCounts.Sum();
                    // Call order fixes the list order: unseated or add-table first, then a move,
                    // then a final table or break.
                    AddSeatUnseatedPlayersOrAddTableSuggestion(tableBalancingSuggestions);
                    AddMovePlayerSuggestion(tableBalancingSuggestions);
                    AddBreakTableSuggestion(tableBalancingSuggestions);
                    _seating = null;
                }
            });

            return tableBalancingSuggestions;
        }

        /// <summary>
        /// Action values without a case here do nothing.
        /// </summary>
        public async Task DoAction(SeatingModel seating)
        {
            switch (Action)
            {
                case TableBalancingAction.SeatUnseatedPlayers:
                    {
                        await DoUnseatedPlayersAction(seating);
                        break;
                    }

                case TableBalancingAction.AddTableForUnseated:
                    {
                        await DoAddTableForUnseatedAction(seating);
                        break;
                    }

                case TableBalancingAction.MovePlayer:
                    {
                        await DoPlayerMovementSuggestion(seating);
                        break;
                    }

                case TableBalancingAction.BreakTable:
                    {
                        await DoBreakTableSuggestion(seating);
                        break;
                    }

                case TableBalancingAction.FinalTable:
                    {
                        await DoFinalTableSuggestion(seating);
                        break;
                    }
            }
        }

        private static void AddSeatUnseatedPlayersOrAddTableSuggestion(List<TableBalancingSuggestion> tableBalancingSuggestions)
        {
            // Counts a copy of the unseated list rather than the live collection.
            var unseatedPlayerCount = _seating.UnseatedPlayers.SafeCopy().Count;
            var freeSeatCount = _seating.GetFreeSeatCount(false, -1);
            // With no free seat anywhere, the suggestion becomes adding a table instead of seating
            // players.
            if (unseatedPlayerCount > 0)
            {
                if (freeSeatCount > 0)
                {
                    tableBalancingSuggestions.Add(NewSeatUnseatedPlayersSuggestion(unseatedPlayerCount, freeSeatCount));
                }
                else
                {
                    tableBalancingSuggestions.Add(NewAddTableForUnseatedSuggestion());
                }
            }
        }

        private static TableBalancingSuggestion NewSeatUnseatedPlayersSuggestion(int unseatedPlayerCount, int freeSeatCount)
        {
            // Seats at most as many players as there are free seats; for example 5 unseated and 3
            // free gives "Seat 3 unseated players".
            var moveCount = Math.Min(unseatedPlayerCount, freeSeatCount);
            var s = moveCount == 1 ? "" : "s";
            var s3 = moveCount == 1 ? "" : "(s)";
            return new TableBalancingSuggestion
            {
                Action = TableBalancingAction.SeatUnseatedPlayers,
                Title = $"Seat {moveCount} unseated player{s}",
                Text = $"Move unseated player{s} to randomly selected free seat{s} on table{s3} with the fewest players."
            };
        }

        private static TableBalancingSuggestion NewAddTableForUnseatedSuggestion()
        {
            return new TableBalancingSuggestion
            {
                Action = TableBalancingAction.AddTableForUnseated,
                Title = "Add table for unseated players"
            };
        }

        private async Task DoUnseatedPlayersAction(SeatingModel seating)
        {
            await seating.ShowUnseatedActionDialogAsync();
        }

        private async Task DoAddTableForUnseatedAction(SeatingModel seating)
        {
            await seating.DoAddTable();

            await seating.ShowUnseatedActionDialogAsync();
        }

        /// <summary>
        /// Suggests at most one move: from a random fullest table to a random emptiest table that
        /// still has a free seat.
        /// </summary>
        private static void AddMovePlayerSuggestion(List<TableBalancingSuggestion> tableBalancingSuggestions)
        {
            if (_freeSeatCount == 0 || _tableCount == 1)
            {
                return; // can't move a player
            }

            // Acts only when the spread exceeds the allowed difference. For example, max 9, min 6
            // and diff 2 gives 6 < 7, so a move is suggested; with min 7 it is not.
            if (_minPlayersPerTable < _maxPlayersPerTable - _seating.TableBalancingMaxPlayersDiff)
            {
                List<int> tableNumsWithMaxPlayerCount = null;
                List<int> tableNumsWithMinPlayerCount = null;
                for (var i = 1; i <= _tableCount; ++i)
                {
                    var playerCount = _tempTablePlayerCounts[i];
                    // Tables marked -1 count as neither source nor target.
                    if (playerCount != -1)
                    {
                        var freeSeatCount = _tempTableFreeSeatCounts[i];
                        if (playerCount == _maxPlayersPerTable)
                        {
                            tableNumsWithMaxPlayerCount ??= new List<int>();
                            tableNumsWithMaxPlayerCount.Add(i);
                        }
                        else if (playerCount == _minPlayersPerTable && freeSeatCount > 0)
                        {
                            tableNumsWithMinPlayerCount ??= new List<int>();
                            tableNumsWithMinPlayerCount.Add(i);
                        }
                    }
                }

                // A move needs at least one source and one target with room; otherwise nothing is
                // added.
                if (tableNumsWithMaxPlayerCount == null || tableNumsWithMaxPlayerCount.Count == 0
                    || tableNumsWithMinPlayerCount == null || tableNumsWithMinPlayerCount.Count == 0)
                {
                    return;
                }

                var moveFromTableNum = tableNumsWithMaxPlayerCount[_seating.GetRandom(tableNumsWithMaxPlayerCount.Count)];
                var moveToTableNum = tableNumsWithMinPlayerCount[_seating.GetRandom(tableNumsWithMinPlayerCount.Count)];
                // The guard keeps source and target distinct and positive before the suggestion is
                // added.
                if (moveFromTableNum > 0 && moveToTableNum > 0 && moveFromTableNum != moveToTableNum)
                {
                    tableBalancingSuggestions.Add(NewPlayerMovementSuggestion(moveFromTableNum, moveToTableNum));
                }
            }
        }

        /// <summary>
        /// TableNum is the source table, which DoPlayerMovementSuggestion brings into view.
        /// HasNextStep is false because the player must be chosen and moved by hand.
        /// </summary>
        private static TableBalancingSuggestion NewPlayerMovementSuggestion(int moveFromTableNum, int moveToTableNum)
        {
            return new TableBalancingSuggestion
            {
                Action = TableBalancingAction.MovePlayer,
                Title = "Move player from Table " + TableStatus.FormatTableIndex(moveFromTableNum) + " to Table " + TableStatus.FormatTableIndex(moveToTableNum),
                Text = $"Select the player who would be the next big blind on table {TableStatus.FormatTableIndex(moveFromTableNum)} and move them to the worst position (closest to current big blind) on table {TableStatus.FormatTableIndex(moveToTableNum)}.",
                HasNextStep = false,
                TableNum = moveFromTableNum,
            };
        }

        /// <summary>
        /// Only shows the source table on the UI thread; the move itself is left to the user.
        /// </summary>
        private async Task DoPlayerMovementSuggestion(SeatingModel seating)
        {
            await XObject.RunOnUIThreadAsync(() =>
            {
                seating.OnRequestShowTable(TableNum);
            });
        }

        private static void AddBreakTableSuggestion(List<TableBalancingSuggestion> tableBalancingSuggestions)
        {
            if (_freeSeatCount == 0 || _tableCount == 1)
            {
                return; // can't break a table
            }

            var unseatedPlayerCount = _seating.UnseatedPlayers.Count;
            // Negative entries are clamped to 0, so marked tables do not reduce the total.
            var totalPlayerCount = unseatedPlayerCount + (_tempTablePlayerCounts.Sum(playerCount => playerCount > 0 ? playerCount : 0));

            List<int> finalTableNums = null;
            var finalTableMaxPlayerCount = 0;
            List<int> breakTableNums = null;

            var occupiedTableCount = 0;
            for (var tableNum = 1; tableNum <= _tableCount; ++tableNum)
            {
                var tablePlayerCount = _tempTablePlayerCounts[tableNum];
                if (tablePlayerCount > 0)
                {
                    ++occupiedTableCount;
                    var tableFreeSeatCount = _tempTableFreeSeatCounts[tableNum];
                    // A table can become the final table when its players plus free seats hold
                    // everyone. For example, 10 players in total and a table with 6 players and 4
                    // free seats qualifies.
                    if (tablePlayerCount + tableFreeSeatCount >= totalPlayerCount)
                    {
                        finalTableNums ??= new List<int>();
                        finalTableNums.Add(tableNum);
                        finalTableMaxPlayerCount = Math.Max(finalTableMaxPlayerCount, tablePlayerCount);
                    }
                    // A table can be broken when the free seats at other tables, after reserving
                    // seats for unseated players, hold all its players. For example, 9 free seats
                    // in total, 2 of them here, 1 unseated and 3 players here gives 9-2-1=6 ≥ 3.
                    if (_freeSeatCount - tableFreeSeatCount - unseatedPlayerCount >= tablePlayerCount)
                    {
                        breakTableNums ??= new List<int>();
                        breakTableNums.Add(tableNum);
                    }
                }
            }

            // Both final-table and break suggestions need at least two tables with players.
            if (occupiedTableCount <= 1)
            {
                // don't suggest final table on the only table
                return;
            }

            // Neither suggestion is made before the tournament starts, and a final table takes
            // priority over breaking a table.
            if (_seating.BlindsModel.TournamentStarted)
            {
                if (finalTableNums != null && finalTableNums.Count > 0)
                {
                    // Keeping only the candidates with the most players means the fewest players
                    // have to move to the final table.
                    var finalTableNumsWithMostPlayers = finalTableNums.Where(t => _tempTablePlayerCounts[t] == finalTableMaxPlayerCount).ToList();
                    if (!XLog.Assert(finalTableNumsWithMostPlayers.Count > 0, "finalTableNumsWithMostPlayers.Count > 0"))
                    {
                        return;
                    }
                    var tableNum = finalTableNumsWithMostPlayers[_seating.GetRandom(finalTableNumsWithMostPlayers.Count)];
                    if (tableNum > 0)
                    {
                        tableBalancingSuggestions.Add(NewFinalTableSuggestion(tableNum));
                    }
                }
                else if (breakTableNums != null && breakTableNums.Count > 0)
                {
                    // Any qualifying table may be broken; one is picked at random.
                    var tableNum = breakTableNums[_seating.GetRandom(breakTableNums.Count)];
                    if (tableNum > 0)
                    {
                        tableBalancingSuggestions.Add(NewBreakTableSuggestion(tableNum));
                    }
                }
            }
        }

        private static TableBalancingSuggestion NewBreakTableSuggestion(int tableNum)
        {
            return new TableBalancingSuggestion
            {
                Action = TableBalancingAction.BreakTable,
                Title = "Break Table " + TableStatus.FormatTableIndex(tableNum),
                Text = "Move all players from table " + TableStatus.FormatTableIndex(tableNum) + " to randomly selected seats at other tables.",
                TableNum = tableNum
            };
        }

        private static TableBalancingSuggestion NewFinalTableSuggestion(int tableNum)
        {
            return new TableBalancingSuggestion
            {
                Action = TableBalancingAction.FinalTable,
                Title = "Make Table " + TableStatus.FormatTableIndex(tableNum) + " the Final Table",
                Text = "Move all players to randomly selected seats on table " + TableStatus.FormatTableIndex(tableNum) + ".",
                TableNum = tableNum
            };
        }

        /// <summary>
        /// Looks the table up again by number, since the suggestion stores only TableNum. If no
        /// table matches, the assert fails and no dialog opens.
        /// </summary>
        private async Task DoBreakTableSuggestion(SeatingModel seating)
        {
            var tableStatus = seating.Tables.FirstOrDefault(t => t.TableNum == TableNum);
            if (XLog.AssertNotNull(tableStatus, nameof(tableStatus)))
            {
                await seating.ShowBreakTableDialog(tableStatus);
            }
        }

        /// <summary>
        /// Shows the chosen table on the UI thread first, then awaits the final-table dialog for
        /// it.
        /// </summary>
        private async Task DoFinalTableSuggestion(SeatingModel seating)
        {
            var tableStatus = seating.Tables.FirstOrDefault(t => t.TableNum == TableNum);
            if (XLog.AssertNotNull(tableStatus, nameof(tableStatus)))
            {
                await XObject.RunOnUIThreadAsync(() =>
                {
                    seating.OnRequestShowTable(TableNum);
                });

                await seating.ShowMakeFinalTableDialog(tableStatus);
            }
        }
    }
}
