/*
 * Owns the blinds model reference and the collection of selectors, registering five of them in a
 * fixed order. This file also defines three of those selectors. They draw on the player database,
 * on the players still in the tournament, and on every seat of the initial table layout. Each
 * builds a list of display strings, sets allOptionsCount to that list's size, and hands the list
 * to SelectFromAllOptions in the base class. Only the current-game selector reports errors of its
 * own. The others return an empty result when there is nothing to pick, which the base class
 * reports as "Couldn't select any options".
 */
using System.Collections.Generic;
using System.Linq;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Tools.RandomSelector
{
    public class RandomSelectorModel
    {
        public readonly XBlindsModel BlindsModel;
        /// <summary>
        /// The order of the Add calls below sets the order of the selectors in this collection.
        /// </summary>
        public readonly XCollection<BaseSelector> Selectors = new XCollection<BaseSelector>(true);

        public RandomSelectorModel(XBlindsModel xblinds)
        {
            // Assigned before the selectors are created; they reach it through
            // BaseSelector.BlindsModel when a selection runs.
            BlindsModel = xblinds;
            
            Selectors.Add(new PlayersInDatabaseSelector(this));
            Selectors.Add(new PlayersInCurrentGameSelector(this));
            Selectors.Add(new SeatsFromInitialConfigSelector(this));
            Selectors.Add(new SeatsFromCurrentGameSelector(this));
            Selectors.Add(new RandomNumbersSelector(this));
        }
    }
    
    public class PlayersInDatabaseSelector : BaseSelector
    {
        public PlayersInDatabaseSelector(RandomSelectorModel randomSelectorModel) : base(randomSelectorModel)
        {
        }

        public override string TitleWithLineBreaks => "Players in\nDatabase";
        public override string Description => "Select random players from the Player Database.";
        public override string SelectedItemNamePlural => "Players";

        /// <summary>
        /// Names are formatted with the sidebar's current name format at selection time, so a
        /// format change applies from the next run.
        /// </summary>
        protected override List<string> Select(int requestCount, out int allOptionsCount, out string errorStr)
        {
            var players = BlindsModel.PlayerDatabase.Players.SafeCopy();
            var playerNameFormat = BlindsModel.SidebarModel.PlayerNameFormat;
            var names = players.Select(p => p.GetDisplayName(playerNameFormat)).ToList();
            allOptionsCount = names.Count;
            // No error even when the database is empty; an empty list then falls through to the
            // base class's "Couldn't select any options" case.
            errorStr = null;
            
            return SelectFromAllOptions(names, requestCount);
        }
    }

    public class PlayersInCurrentGameSelector : BaseSelector
    {
        public PlayersInCurrentGameSelector(RandomSelectorModel randomSelectorModel) : base(randomSelectorModel)
        {
        }

        public override string TitleWithLineBreaks => "Players in\nCurrent Game";
        public override string Description => "Select random players still playing in the current game.\n(Only when player tracking uses the Player Database)";
        public override string SelectedItemNamePlural => "Players";

        protected override List<string> Select(int requestCount, out int allOptionsCount, out string errorStr)
        {
            // Works only in database tracking mode; otherwise it returns null with an error and a
            // count of zero.
            if (!BlindsModel.PlayerTrackingUsesDatabase)
            {
                allOptionsCount = 0;
                errorStr = "Player Tracking Mode must be set to Player Database";
                return null;
            }

            var players = BlindsModel.GameStatus.GetPlayersRemainingInTournament();

            allOptionsCount = players.Count;
            // Unlike the database selector, an empty tournament is reported as an explicit error.
            if (allOptionsCount == 0)
            {
                errorStr = "No players in tournament";
                return null;
            }
            
            var playerNameFormat = BlindsModel.SidebarModel.PlayerNameFormat;
            var names = new List<string>(); 
            foreach (var player in players)
            {
                var playerName = player.GetDisplayName(playerNameFormat); 
                
                // A seat suffix is added only when seating is active, the player has a status and
                // that status is a real seat. For example, the name becomes "<name>:\n<long table
                // name> - Seat 4", so the picked string also tells where the player sits.
                if (BlindsModel.Seating.SeatingActive)
                {
                    var playerStatus = BlindsModel.Seating.GetPlayerStatus(player.PlayerId);
                    if (playerStatus != null)
                    {
                        if (playerStatus.Seat.IsSeat)
                        {
                            var tableName = BlindsModel.Seating.GetLongTableName(playerStatus.Seat.TableNum);
                            playerName += $":\n{tableName} - Seat {playerStatus.Seat.SeatNum}";
                        }
                    }
                }

                names.Add(playerName);
            }

            errorStr = null;
            
            return SelectFromAllOptions(names, requestCount);
        }
    }

    public class SeatsFromInitialConfigSelector : BaseSelector
    {
        public SeatsFromInitialConfigSelector(RandomSelectorModel randomSelectorModel) : base(randomSelectorModel)
        {
        }

        public override string TitleWithLineBreaks => "Seats from\nInitial Tables";
        public override string Description => "Select random seats from the initial seating configuration.";
        public override string SelectedItemNamePlural => "Seats";

        protected override List<string> Select(int requestCount, out int allOptionsCount, out string errorStr)
        {
            // Builds one label per table and seat, numbering both from 1. Two tables of 9 seats
            // give 18 options, "<table> - Seat 1" through "Seat 9" for each table. With zero
            // tables or seats the list is empty and no error is set.
            var tableCount = BlindsModel.Seating.InitialTableCount;
            var seatsPerTable = BlindsModel.Seating.SeatsPerTable;

            var seats = new List<string>();

            for (int t = 1; t <= tableCount; t++)
            {
                for (int s = 1; s <= seatsPerTable; s++)
                {
                    var tableName = BlindsModel.Seating.GetLongTableName(t);
                    seats.Add($"{tableName} - Seat {s}");
                }
            }

            allOptionsCount = seats.Count;
            errorStr = null;
            
            return SelectFromAllOptions(seats, requestCount);
        }
    }
}
