/*
 * Supplies the English labels of the seating configuration page as static properties, each
 * returning a fixed literal, so reading one never depends on the current language or on any other
 * state.
 */
namespace BrameVan.BlindsAreUp.Features.Language;

/// <summary>
/// Texts of the seating configuration page (English; the display strings of the blinds screen
/// are the LangStringIds).
/// </summary>
public partial class Lang
{
    public static string ConfigureSeating => "Configure Seating";
    public static string Configuration => "Configuration";
    public static string TrackingModeButton => "Tracking Mode";
    /// <summary>
    /// A full sentence rather than a label, tying the seating option to the Player Database
    /// tracking mode named by TrackingModeButton.
    /// </summary>
    public static string TrackingModeSeatingReminder => "Seating needs the Player Tracking Mode set to Player Database.";
    public static string SeatingOptionEnable => "Enable Seating";
    public static string InitialReservedSeats => "Initial Reserved Seats";
    public static string InitialTableCount => "Initial Number of Tables";
    public static string SeatsPerTable => "Seats per Table";
    public static string KeepPlayersInReservedSeats => "Keep Players in Reserved Seats";
    public static string EnableTableBalancingWarnings => "Enable Table Balancing Warnings";
    public static string Display => "Display";
    public static string SeatListSeatListHeading => "Seat List";
    public static string GenericOptions => "Options";
    /// <summary>
    /// The three seat display radio choices, with Off first, come as a group; a new choice needs
    /// its own property here.
    /// </summary>
    public static string SeatDisplayRadioOff => "Off";
    public static string SeatDisplayRadioShowAllSeats => "Show All Seats";
    public static string SeatDisplayRadioShowRecent => "Show Recent Seats";
    /// <summary>
    /// The two sort choices for the seat list; SeatDisplayOrderBy is their group label.
    /// </summary>
    public static string SeatDisplayOrderByTableAndSeat => "Table and Seat";
    public static string SeatDisplayOrderByName => "Player Name";
    public static string SeatDisplayOrderBy => "Order By";
    /// <summary>
    /// Numbers or letters for naming tables, labelled by TableIndex.
    /// </summary>
    public static string TableIndexNumeric => "Numbers";
    public static string TableIndexChar => "Letters";
    public static string TableIndex => "Table Index";
    public static string SeatScrollSpeed => "Scroll Speed";
    public static string SeatTextSize => "Text Size";
    /// <summary>
    /// Long sentence-style labels for the display options.
    /// </summary>
    public static string SeatsShowFullScreenBeforeStartOfGame => "Show Seats Full Screen before the Start of the Game";
    public static string SeatsReplacePreviousNextBlinds => "Show Seats in place of the Previous and Next Blinds";
    public static string SeatsOutlineText => "Outline Text";
    public static string CustomTableNames => "Custom Table Names";
}
