/*
 * Identifies a seat by a table number and a seat number, packed into one integer id as
 * tableNum*100 + seatNum. Converts seats to and from that id, CSV text and display strings. CSV
 * parsing checks ranges and reports errors through an out string: a single field falls back to
 * NoSeat, and a bad field in a list is skipped. The id-list helpers can drop seats beyond a table
 * or seat limit. Equality, ordering and hashing go through the id. Display strings format the
 * table part with TableStatus.FormatTableIndex, using either a given format or SeatingModel's
 * global one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace BrameVan.BlindsAreUp.Features.Seating.Models
{
    public readonly struct TableSeat : IComparable, IComparable<TableSeat>, IEquatable<TableSeat>
    {
        /// <summary>
        /// Default value: every number is 0 and CsvField is null, so IsNoSeat is true.
        /// </summary>
        public static readonly TableSeat NoSeat;

        /// <summary>
        /// Packed id, e.g. table 3 seat 7 gives 307; FromId recovers both parts only while SeatNum
        /// stays within 0..99.
        /// </summary>
        public readonly int Id;

        public readonly int TableNum;

        public readonly int SeatNum;

        /// <summary>
        /// Id as text, computed once in the constructor; null for the default seat.
        /// </summary>
        public readonly string CsvField;


        /// <summary>
        /// Splits an id back into its parts, e.g. 307 gives table 3 seat 7 and 0 gives the no-seat
        /// value.
        /// </summary>
        public static TableSeat FromId(int id)
        {
            int tableNum = id / 100;
            int seatNum = id % 100;
            return new TableSeat(tableNum, seatNum);
        }

        public static int TableNumFromId(int id)
        {
            return id / 100;
        }


        /// <summary>
        /// Produces the same value as NoSeat.
        /// </summary>
        public TableSeat()
        {
            Id = 0;
            TableNum = 0;
            SeatNum = 0;

            CsvField = null;
        }
        public TableSeat(int tableNum, int seatNum)
        {
            Id = (tableNum * 100) + seatNum;
            TableNum = tableNum;
            SeatNum = seatNum;

            this.CsvField = this.Id.ToString();
        }

        /// <summary>
        /// Both parts must be positive; a value such as table 2 seat 0 is neither IsSeat nor
        /// IsNoSeat.
        /// </summary>
        public bool IsSeat
        {
            get { return TableNum > 0 && SeatNum > 0; }
        }

        public bool IsNoSeat
        {
            get { return TableNum == 0 && SeatNum == 0; }
        }


        /// <summary>
        /// other conversion should go through player tracking model
        /// </summary>
        public static TableSeat FromCsvField(string field, out string errors)
        {
            // A blank field returns NoSeat with no error; a field that is not numeric, is zero or
            // negative, or falls out of range returns NoSeat with an error message.
            TableSeat seat = TableSeat.NoSeat;
            if (string.IsNullOrWhiteSpace(field))
            {
                errors = null;
                return seat;
            }
            if (!int.TryParse(field, out int id) || id <= 0)
            {
                errors = "Invalid seat definition '" + field + "'";
                return seat;
            }
            int tableNum = id / 100;
            // Equals id % 100 for positive ids; "1205" gives table 12 seat 5, "0312" gives table 3
            // seat 12, and "2613" fails because table 26 is above 25.
            int seatNum = id - tableNum * 100;
            if (tableNum < 1 || tableNum > 25 || seatNum < 1 || seatNum > 12)
            {
                errors = "Invalid seat definition '" + field + "'";
                return seat;
            }
            errors = null;
            return new TableSeat(tableNum, seatNum);
        }


        /// <summary>
        /// A limit of -1 means no limit on that part; otherwise a seat is dropped when it exceeds
        /// either limit, e.g. tableNumMax 2 keeps 105 and drops 305.
        /// </summary>
        public static List<int> ToIdList(IReadOnlyList<TableSeat> seats, int tableNumMax = -1, int seatNumMax = -1)
        {
            // Null input yields an empty list rather than null.
            if (seats == null)
                return [];

            // when empty, or after game is over
            if (tableNumMax == -1 && seatNumMax == -1)
                return seats.Select(s => s.Id).ToList();

            var idList = new List<int>();
            foreach (var seat in seats)
            {
                if (tableNumMax != -1)
                {
                    if (seat.TableNum > tableNumMax)
                        continue;
                }
                if (seatNumMax != -1)
                {
                    if (seat.SeatNum > seatNumMax)
                        continue;
                }
                idList.Add(seat.Id);
            }
            return idList;
        }

        /// <summary>
        /// Reverse of ToIdList with the same -1 rule; the unfiltered path returns an array and the
        /// filtered path a list.
        /// </summary>
        public static IReadOnlyList<TableSeat> FromIdList(IEnumerable<int> idList, int tableNumMax = -1, int seatNumMax = -1)
        {
            if (idList == null)
                return [];

            if (tableNumMax == -1 && seatNumMax == -1)
                return idList.Select(FromId).ToArray();

            var seats = new List<TableSeat>();
            foreach (var id in idList)
            {
                var seat = TableSeat.FromId(id);
                if (tableNumMax != -1)
                {
                    if (seat.TableNum > tableNumMax)
                        continue;
                }
                if (seatNumMax != -1)
                {
                    if (seat.SeatNum > seatNumMax)
                        continue;
                }
                seats.Add(seat);
            }

            return seats;
        }

        /// <summary>
        /// Ids joined by commas with no spaces, e.g. "105,307"; a null or empty list gives "".
        /// </summary>
        public static string ToCsvList(IReadOnlyList<TableSeat> seats)
        {
            if (seats == null || seats.Count == 0)
                return "";

            return string.Join(',', seats.Select(s => s.Id));
        }

        /// <summary>
        /// Non-integer fields are skipped silently; integer fields that fail FromCsvField's checks
        /// are skipped too, and only the first such error is reported. fields must not be null,
        /// since foreach would throw.
        /// </summary>
        public static List<TableSeat> FromCsvList(List<string> fields, out string errors)
        {
            errors = null;
            var seats = new List<TableSeat>();
            foreach (string field in fields)
            {
                if (int.TryParse(field, out int seatId))
                {
                    var seat = TableSeat.FromCsvField(field, out string fieldErrors);
                    if (fieldErrors != null)
                    {
                        if (errors == null) errors = fieldErrors;
                        continue; // keep going, don't add seat
                    }
                    seats.Add(seat);
                }
            }
            return seats;
        }


        /// <summary>
        /// Table 3 seat 7 renders as "3-7" with number indexes and "C-7" with letter indexes.
        /// </summary>
        public override string ToString()
        {
            return ToString(SeatingModel.GlobalTableIndexFormat);
        }

        public string ToString(TableIndexFormat tableIndexFormat)
        {
            if (IsNoSeat)
                return "No Seat";

            return $"{TableStatus.FormatTableIndex(TableNum, tableIndexFormat)}-{SeatNum}";
        }

        public string ToShortString()
        {
            return ToShortString(SeatingModel.GlobalTableIndexFormat);
        }

        public string ToShortString(TableIndexFormat tableIndexFormat)
        {
            if (IsNoSeat)
                return "No Seat";

            return $"{TableStatus.FormatTableIndex(TableNum, tableIndexFormat)}-{SeatNum}";
        }

        public string ToLongString()
        {
            return ToLongString(SeatingModel.GlobalTableIndexFormat);
        }

        public string ToLongString(TableIndexFormat tableIndexFormat)
        {
            if (IsNoSeat)
                return "No Seat";

            // Long form, e.g. "Table C, Seat 7".
            return $"Table {TableStatus.FormatTableIndex(TableNum, tableIndexFormat)}, Seat {SeatNum}";
        }

        /// <summary>
        /// Compares ids only; CsvField plays no part.
        /// </summary>
        public static bool operator ==(TableSeat s1, TableSeat s2)
        {
            return s1.Id == s2.Id;
        }

        public static bool operator !=(TableSeat s1, TableSeat s2)
        {
            return s1.Id != s2.Id;
        }

        public override int GetHashCode()
        {
            // Produces the same value as Id, so seats that compare equal hash equally.
            return TableNum * 100 + SeatNum;
        }

        public int CompareTo(object obj)
        {
            // Null sorts before any seat; objects of any other type throw ArgumentException.
            if (obj == null)
                return 1;
            if (obj is TableSeat)
            {
                var s = (TableSeat)obj;
                return this.Id.CompareTo(s.Id);
            }
            throw new ArgumentException("Must be TableSeat");
        }

        public int CompareTo(TableSeat s)
        {
            return this.Id.CompareTo(s.Id);
        }

        public override bool Equals([NotNullWhen(true)] object obj)
        {
            return base.Equals(obj);
        }

        public bool Equals(TableSeat s)
        {
            return this.Id == s.Id;
        }
    }

    public static class TableSeatExtensions
    {
        /// <summary>
        /// Returns "None" for null or empty input, otherwise the short strings joined with ", ",
        /// e.g. "A-1, C-7".
        /// </summary>
        public static string ToDisplayString(this IReadOnlyList<TableSeat> tableSeats)
        {
            if (tableSeats == null || tableSeats.Count == 0)
                return "None";

            var sb = new StringBuilder();
            foreach (var s in tableSeats)
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(s.ToShortString());
            }
            return sb.ToString();
        }
    }
}
