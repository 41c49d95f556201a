/*
 * Holds the live state of one table: its fixed number, its seat statuses, display names, and
 * active and warning flags kept as properties through the XObject GetString, GetBool and Set
 * accessors. Seats are created when a player is assigned to a seat number that has none, and are
 * added or removed to match a seat count, with collection changes made on the UI thread. The short
 * index and long name come from the table number and the global index format, with a custom name
 * taking over the long name when set. UpdateTableNames recomputes these and every seat's label.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Seating.Models
{
    public class TableStatus : XObject
    {
        // EVENTS
        public event Action<SeatStatus, Player> SeatedPlayerChanged;
        /// <summary>
        /// Internal, so only code in this assembly raises SeatedPlayerChanged with the seat and the
        /// player.
        /// </summary>
        internal void OnSeatedPlayerChanged(SeatStatus seatStatus, Player player)
        {
            SeatedPlayerChanged?.Invoke(seatStatus, player);
        }


        public readonly int TableNum;

        public readonly XCollection<SeatStatus> Seats = new XCollection<SeatStatus>(true, SeatStatus.SortOrderById, true);


        // CONSTRUCTOR
        public TableStatus(int tableNum)
        {
            TableNum = tableNum;
            this.TableIndex = GetTableIndex();
            // Ties OnCustomTableNameChanged to CustomTableName so LongTableName follows the custom
            // name from construction on.
            this.BindAndRunNow(nameof(CustomTableName), this.OnCustomTableNameChanged);
            // New tables start active and with no seating warning.
            this.IsActive = true;
            this.ShowSeatingWarning = false;
        }


        #region Model Properties

        public string TableIndex
        {
            get { return GetString("", nameof(TableIndex)); }
            private set { Set(value, nameof(TableIndex)); }
        }

        // can change underline properties, but can't change seats!
        public string CustomTableName
        {
            get { return GetString("", nameof(CustomTableName)); }
            set { Set(value, nameof(CustomTableName)); }
        }

        public string LongTableName
        {
            get { return GetString("", nameof(LongTableName)); }
            private set { Set(value, nameof(LongTableName)); }
        }

        public bool IsActive
        {
            get { return GetBool(false, nameof(IsActive)); }
            set { Set(value, nameof(IsActive)); }
        }

        public bool ShowSeatingWarning
        {
            get { return GetBool(false, nameof(ShowSeatingWarning)); }
            set { Set(value, nameof(ShowSeatingWarning)); }
        }


        /// <summary>
        /// IsEmptyTable and HasOccupiedSeats are exact opposites; each scans for the first occupied
        /// seat.
        /// </summary>
        public bool IsEmptyTable => Seats.FirstOrDefault(s => s.IsOccupiedSeat) == null;
        public bool HasOccupiedSeats => Seats.FirstOrDefault(s => s.IsOccupiedSeat) != null;
        public bool HasReservedSeats => Seats.FirstOrDefault(s => s.IsReservedSeat) != null;

        public int OccupiedSeatCount => Seats.Count(s => s.IsOccupiedSeat);
        public int ReservedSeatCount => Seats.Count(s => s.IsReservedSeat);

        public int PlayerCount => Seats.Count(s => s.IsOccupiedByPlayer);
        public int NonPlayerCount => Seats.Count(s => s.IsOccupiedByNonPlayer);

        /// <summary>
        /// Counts seats that are both reserved and occupied by a player, so non-player occupants
        /// are left out.
        /// </summary>
        public int PlayersInReservedSeatsCount => Seats.Count(s => s.IsReservedSeat && s.IsOccupiedByPlayer);

        #endregion


        public SeatStatus SetPlayerSeat(PlayerStatus playerStatus, TableSeat seat)
        {
            // A null player, or a seat belonging to another table, is logged and gives a null
            // result.
            if (!XLog.AssertArgumentNotNull(playerStatus, nameof(playerStatus), nameof(SetPlayerSeat)))
                return null;

            if (!XLog.Assert(seat.TableNum == this.TableNum, nameof(SetPlayerSeat), nameof(SetPlayerSeat)))
                return null;

            var seatNum = seat.SeatNum;

            // get existing seat
            var seatStatus = Seats.FirstOrDefault(s => s.SeatNum == seatNum);

            // create new seat if needed
            if (seatStatus == null)
            {
                // A seat number with no status yet gets one here, so assigning a seat can add
                // seats beyond the count set by SetSeatCount.
                seatStatus = new SeatStatus(this, new TableSeat(this.TableNum, seatNum));
                Seats.Add(seatStatus);
            }

            // Assigning replaces whatever player sat there before.
            seatStatus.SeatedPlayerStatus = playerStatus;

            return seatStatus;
        }


        public async Task SetSeatCount(int newSeatsPerTable)
        {
            // Runs on a background thread, while each change to Seats is sent to the UI thread and
            // awaited one at a time.
            await Task.Run(async () =>
            {
                // Snapshot taken before removals; removed seats remain in it, but the add loop
                // only looks at numbers up to newSeatsPerTable.
                var seatsCopy = Seats.SafeCopy();

                // remove un-needed seats
                foreach (var seat in seatsCopy)
                {
                    // E.g. shrinking from 10 seats to 8 removes seats 9 and 10.
                    if (seat.SeatNum > newSeatsPerTable)
                        await XObject.RunOnUIThreadAsync(() => Seats.Remove(seat));
                }

                // add missing seats
                for (int seatNum = 1; seatNum <= newSeatsPerTable; ++seatNum)
                {
                    int i = seatNum - 1;
                    // A seat is added when the snapshot is shorter or holds a different number at
                    // position seatNum-1; the assert keeps a number already in the snapshot from
                    // being added twice.
                    if (seatsCopy.Count < seatNum || seatsCopy[i].SeatNum != seatNum)
                    {
                        if (XLog.Assert(seatsCopy.FirstOrDefault(s => s.SeatNum == seatNum) == null, nameof(SetSeatCount), nameof(SetSeatCount)))
                        {
                            var newSeat = new SeatStatus(this, new TableSeat(TableNum, seatNum));
                            await XObject.RunOnUIThreadAsync(() => Seats.Add(newSeat));
                        }
                    }
                }

            });
        }


        /// <summary>
        /// Refreshes the table index, the long name and every seat's label, for use after the
        /// global index format changes.
        /// </summary>
        public void UpdateTableNames()
        {
            this.TableIndex = GetTableIndex();
            OnCustomTableNameChanged();
            foreach (var seat in Seats)
            {
                seat.UpdateTableSeatNumber();
            }
        }

        public void OnCustomTableNameChanged()
        {
            var customName = CustomTableName;
            // A blank or whitespace custom name falls back to the table index, e.g. "C".
            LongTableName = !string.IsNullOrWhiteSpace(customName) ? customName : GetTableIndex();
        }


        private string GetTableIndex()
        {
            return FormatTableIndex(TableNum, SeatingModel.GlobalTableIndexFormat);
        }

        public override string ToString()
        {
            return TableIndex;
        }


        public static string FormatTableIndex(int tableNum)
        {
            return FormatTableIndex(tableNum, SeatingModel.GlobalTableIndexFormat);
        }

        public static string FormatTableIndex(int tableNum, TableIndexFormat tableIndexFormat)
        {
            switch (tableIndexFormat)
            {
                case TableIndexFormat.Numbers:
                    return tableNum.ToString();
                case TableIndexFormat.Letters:
                    return TableNumberAsLetters(tableNum);
                // An unknown format logs an internal error and falls back to plain digits.
                default:
                    XLog.InternalError($"Unsupported TableIndexFormat '{tableIndexFormat}'");
                    return tableNum.ToString();
            }
        }

        public static string TableNumberAsLetters(int index)
        {
            // Zero or negative gives an empty string.
            if (index <= 0)
                return "";  // never null

            try
            {
                if (index <= 26)
                {
                    char first = (char)('A' + (index - 1));
                    return first.ToString();
                }

                // Two-letter names run from 27 = "AA" to 702 = "ZZ"; e.g. 28 gives first2 1 and
                // second 2, so "AB".
                int first2 = (index - 1) / 26;
                if (first2 > 26)
                    return index.ToString();  // more than 702 tables

                int second = ((index - 1) % 26) + 1;
                return $"{(char)('A' + (first2 - 1))}{(char)('A' + (second - 1))}";
            }
            catch (Exception ex)
            {
                // Any exception is logged and the number is returned as digits.
                XLog.Error(ex);
                return index.ToString();
            }
        }
    }
}
