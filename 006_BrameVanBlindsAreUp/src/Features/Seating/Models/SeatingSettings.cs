/*
 * Holds the seating options as plain fields: table and seat counts, reserved seats, up to 25
 * custom table names, and the seat-display options. The constructor fills them through
 * ResetToDefaults, and the static Defaults instance supplies fallback values when parsing. Values
 * move to and from a SeatingModel or another SeatingSettings with the CopyFrom/CopyTo methods.
 * ReadFromCsvFields applies one name/value row at a time, with range checks that fall back to
 * default values. GetFullInfoText renders a multi-line human-readable summary.
 */
using XLib;
using System;
using System.Collections.Generic;
using System.Text;

namespace BrameVan.BlindsAreUp.Features.Seating.Models;

/// <summary>
/// A bag of seat and table counts with no logic of its own.
/// </summary>
public class SeatingModelStatus
{
    public int TableCount;
    public int ActiveTableCount;
    public int OccupiedSeatCount;
    public int FreeSeatCount;
    public int Seats_Count;
    public int SeatedPlayers_Count;
}

public class SeatingSettings
{
	/// <summary>
	/// Every new instance starts out holding the default values, which is what the static Defaults
	/// field relies on.
	/// </summary>
	public SeatingSettings()
	{
		ResetToDefaults();
	}

	public bool SeatingOptionOn;
	public int InitialTableCount;
	public int SeatsPerTable;
    /// <summary>
    /// A shared read-only list; the copy methods pass this reference on rather than building a new
    /// list.
    /// </summary>
    public IReadOnlyList<TableSeat> InitialReservedSeats;
    // If false, after a player is knocked out, the player's new seat is a free seat, and another player can replace the player
    // If true, after a player is knocked out, the player remains in his/her original seat (or a reserved seat)
    public bool KeepPlayersInReservedSeats;

    public bool EnableTableBalancingWarnings;
    public TableIndexFormat TableIndexFormat;
    /// <summary>
    /// Keyed "Table1" to "Table25". An empty string means the table has no custom name.
    /// </summary>
    public XObject CustomTableNames;

    public SeatDisplaySetting SeatDisplaySetting;
    public int SeatDisplayRecentMinutes;    // number of minutes to include in 'recent' seats display
    public bool SeatDisplayFullScreenBeforeStartOfGame;
    public bool SeatDisplayReplacePreviousNextBlinds;
    public SeatDisplayOrder SeatDisplayOrder;
    public int SeatDisplayScrollSpeed;
    public int SeatDisplayTextSize;
    public bool SeatDisplayOutlineText;


    /// <summary>
    /// Builds one line per setting and trims the final newline. For example, InitialTableCount 1
    /// with SeatsPerTable 9 gives "1 table x 9 seats", and 3 gives "3 tables x 9 seats".
    /// </summary>
    public string GetFullInfoText()
	{
		var sb = new StringBuilder();
		sb.AppendLine(SeatingOptionOn ? "Seating enabled" : "Seating not enabled");
		sb.AppendLine($"{InitialTableCount} table{(InitialTableCount == 1 ? "" : "s")} x {SeatsPerTable} seats");
		// A null list leaves nothing after the colon.
		sb.AppendLine($"Reserved seats: {InitialReservedSeats?.ToDisplayString()}");
        sb.AppendLine(KeepPlayersInReservedSeats ? "Knocked-out players stay in reserved seats" : "Knocked-out players leave reserved seats");
        if (EnableTableBalancingWarnings)
        {
            sb.AppendLine("Show table balancing warnings");
        }
		sb.AppendLine($"Table index: {TableIndexFormat}");

        if (CustomTableNames != null && CustomTableNames.HasProperties)
        {
			// Only the keys Table1 to Table25 are listed, and only those with a non-empty name.
			for (int i = 1; i <= 25; i++)
			{
				var customTableName = CustomTableNames.StringProperty($"Table{i}", "");
				if (!string.IsNullOrEmpty(customTableName))
				{
					sb.AppendLine($"Table {TableStatus.FormatTableIndex(i, TableIndexFormat)}: \"{customTableName}\"");
				}
			}
		}

		// An unsupported display setting yields an empty string here, so the summary gets a blank
		// line.
		sb.AppendLine(GetSeatingDisplayInfoText(SeatDisplaySetting, SeatDisplayRecentMinutes));
        if (SeatDisplayFullScreenBeforeStartOfGame)
        {
            sb.AppendLine("Show full-screen before start of game");
        }
        if (SeatDisplayReplacePreviousNextBlinds)
        {
            sb.AppendLine("Replace previous/next blinds");
        }
        sb.AppendLine($"Display order: {GetSeatDisplayOrderText(SeatDisplayOrder)}");
        sb.AppendLine($"Scroll speed: {SeatDisplayScrollSpeed}");
        sb.AppendLine($"Text size: {SeatDisplayTextSize}");
        sb.AppendLine($"Outlined text: {(SeatDisplayOutlineText ? "On" : "Off")}");

        return sb.ToString().TrimEnd();
	}

    /// <summary>
    /// Counts the non-empty names among Table1 to Table25; for example, names set only for Table2
    /// and Table7 give 2. A null or property-less object gives 0.
    /// </summary>
    public static int CustomTableNamesCount(XObject customTableNames)
    {
        var count = 0;
        if (customTableNames != null && customTableNames.HasProperties)
        {
            for (int i = 1; i <= 25; i++)
            {
                var customTableName = customTableNames.StringProperty($"Table{i}", "");
                if (!string.IsNullOrEmpty(customTableName))
                {
                    ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Blanks each of the 25 keys to "" rather than removing them, so HasProperties can still be
    /// true afterwards while CustomTableNamesCount returns 0. Returns early when the null assertion
    /// fails.
    /// </summary>
    public static void ClearCustomTableNames(XObject customTableNames)
    {
        if (!XLog.AssertArgumentNotNull(customTableNames, nameof(customTableNames)))
        {
            return;
        }
        for (int i = 1; i <= 25; i++)
        {
            customTableNames[$"Table{i}"] = "";
        }
    }

    /// <summary>
    /// The Recent case pluralises the unit: 1 gives "1 min" and 5 gives "5 mins". Unknown values
    /// log an internal error and return "".
    /// </summary>
    public static string GetSeatingDisplayInfoText(SeatDisplaySetting seatDisplaySetting, int seatDisplayRecentMinutes)
    {
        switch (seatDisplaySetting)
        {
            case SeatDisplaySetting.Off: return "Seating display off";
            case SeatDisplaySetting.All: return "Display all seats";
            case SeatDisplaySetting.Recent: return $"Display recent seats: {seatDisplayRecentMinutes} min{(seatDisplayRecentMinutes == 1 ? "" : "s")}";
            default:
                XLog.InternalError($"Unsupported {nameof(SeatDisplaySetting)} '{seatDisplaySetting}'");
                return "";
        }
    }

    /// <summary>
    /// Unknown values log an internal error and return "", in the same way as
    /// GetSeatingDisplayInfoText.
    /// </summary>
    public static string GetSeatDisplayOrderText(SeatDisplayOrder seatDisplayOrder)
    {
        switch (seatDisplayOrder)
        {
            case SeatDisplayOrder.TableSeat: return "Table/Seat";
            case SeatDisplayOrder.PlayerName: return "Player Name";
            default:
                XLog.InternalError($"Unsupported {nameof(SeatDisplayOrder)} '{seatDisplayOrder}'");
                return "";
        }
    }

    /// <summary>
    /// The numeric defaults here (3 tables, 9 seats, 5 minutes, speed 3, size 3) are repeated as
    /// literal fallbacks in ReadFromCsvFields, so a change here should be matched there.
    /// </summary>
    public void ResetToDefaults()
    {
        SeatingOptionOn = false;
        InitialTableCount = 3;
        SeatsPerTable = 9;
        // Shares the model's default list rather than copying it.
        InitialReservedSeats = SeatingModel.DefaultInitialReservedSeats;
        KeepPlayersInReservedSeats = true;
        EnableTableBalancingWarnings = true;
        TableIndexFormat = TableIndexFormat.Numbers;
        CustomTableNames = new XObject();
        SeatingSettings.ClearCustomTableNames(CustomTableNames);   // must be after TableIndexFormat and CustomTableNames are set
        SeatDisplaySetting = SeatDisplaySetting.All;
        SeatDisplayRecentMinutes = 5;
        SeatDisplayFullScreenBeforeStartOfGame = false;
        SeatDisplayReplacePreviousNextBlinds = false;
        SeatDisplayOrder = SeatDisplayOrder.TableSeat;
        SeatDisplayScrollSpeed = 3;
        SeatDisplayTextSize = 3;
        SeatDisplayOutlineText = false;
    }

    /// <summary>
    /// Returns early when the model is null and the assertion fails. CustomTableNames gets a new
    /// XObject built from the model's names, so this instance does not hold the model's object
    /// itself.
    /// </summary>
    public void CopyFrom(SeatingModel seatingModel)
    {
        if (!XLog.AssertArgumentNotNull(seatingModel, nameof(seatingModel)))
        {
            return;
        }
        SeatingOptionOn = seatingModel.SeatingOptionOn;
        InitialTableCount = seatingModel.InitialTableCount;
        SeatsPerTable = seatingModel.SeatsPerTable;
        InitialReservedSeats = seatingModel.InitialReservedSeats;     // WARNING: This is a shared IReadOnlyList, DO NOT modify it
        KeepPlayersInReservedSeats = seatingModel.KeepPlayersInReservedSeats;
        EnableTableBalancingWarnings = seatingModel.EnableTableBalancingWarnings;
        TableIndexFormat = seatingModel.TableIndexFormat;
        CustomTableNames = new XObject(seatingModel.CustomTableNames);

        SeatDisplaySetting = seatingModel.SeatDisplaySetting;
        SeatDisplayRecentMinutes = seatingModel.SeatDisplayRecentMinutes;
        SeatDisplayFullScreenBeforeStartOfGame = seatingModel.SeatDisplayFullScreenBeforeStartOfGame;
        SeatDisplayReplacePreviousNextBlinds = seatingModel.SeatDisplayReplacePreviousNextBlinds;
        SeatDisplayOrder = seatingModel.SeatDisplayOrder;
        SeatDisplayScrollSpeed = seatingModel.SeatDisplayScrollSpeed;
        SeatDisplayTextSize = seatingModel.SeatDisplayTextSize;
        SeatDisplayOutlineText = seatingModel.SeatDisplayOutlineText;
    }

    /// <summary>
    /// Custom names are written into the model's existing XObject through ReplaceProperties rather
    /// than by replacing the reference.
    /// </summary>
    public void CopyTo(SeatingModel seatingModel)
	{
        if (!XLog.AssertArgumentNotNull(seatingModel, nameof(seatingModel)))
        {
			return;
        }
        seatingModel.SeatingOptionOn = SeatingOptionOn;
        seatingModel.InitialTableCount = InitialTableCount;
        seatingModel.SeatsPerTable = SeatsPerTable;
        seatingModel.InitialReservedSeats = InitialReservedSeats;       // WARNING: This is a shared IReadOnlyList, DO NOT modify it
        seatingModel.KeepPlayersInReservedSeats = KeepPlayersInReservedSeats;
        seatingModel.EnableTableBalancingWarnings = EnableTableBalancingWarnings;
        seatingModel.TableIndexFormat = TableIndexFormat;
        seatingModel.CustomTableNames.ReplaceProperties(CustomTableNames, true);

        seatingModel.SeatDisplaySetting = SeatDisplaySetting;
        seatingModel.SeatDisplayRecentMinutes = SeatDisplayRecentMinutes;
        seatingModel.SeatDisplayFullScreenBeforeStartOfGame = SeatDisplayFullScreenBeforeStartOfGame;
        seatingModel.SeatDisplayReplacePreviousNextBlinds = SeatDisplayReplacePreviousNextBlinds;
        seatingModel.SeatDisplayOrder = SeatDisplayOrder;
        seatingModel.SeatDisplayScrollSpeed = SeatDisplayScrollSpeed;
        seatingModel.SeatDisplayTextSize = SeatDisplayTextSize;
        seatingModel.SeatDisplayOutlineText = SeatDisplayOutlineText;

        // ResetToInitialReservedSeats is called only when seating is not active. While seating is
        // active, this method leaves the model's current seats as they are.
        if (!seatingModel.SeatingActive)
        {
            seatingModel.ResetToInitialReservedSeats();
        }
    }

    /// <summary>
    /// Unlike CopyTo(SeatingModel), there is no reset step, and the other instance receives a new
    /// XObject built from this one's names.
    /// </summary>
    public void CopyTo(SeatingSettings otherSeatingSettings)
    {
        if (!XLog.AssertArgumentNotNull(otherSeatingSettings, nameof(otherSeatingSettings)))
        {
            return;
        }
        otherSeatingSettings.SeatingOptionOn = SeatingOptionOn;
        otherSeatingSettings.InitialTableCount = InitialTableCount;
        otherSeatingSettings.SeatsPerTable = SeatsPerTable;
        otherSeatingSettings.InitialReservedSeats = InitialReservedSeats;       // WARNING: This is a shared IReadOnlyList, DO NOT modify it
        otherSeatingSettings.KeepPlayersInReservedSeats = KeepPlayersInReservedSeats;
        otherSeatingSettings.EnableTableBalancingWarnings = EnableTableBalancingWarnings;
        otherSeatingSettings.TableIndexFormat = TableIndexFormat;
        otherSeatingSettings.CustomTableNames = new XObject(CustomTableNames);

        otherSeatingSettings.SeatDisplaySetting = SeatDisplaySetting;
        otherSeatingSettings.SeatDisplayRecentMinutes = SeatDisplayRecentMinutes;
        otherSeatingSettings.SeatDisplayFullScreenBeforeStartOfGame = SeatDisplayFullScreenBeforeStartOfGame;
        otherSeatingSettings.SeatDisplayReplacePreviousNextBlinds = SeatDisplayReplacePreviousNextBlinds;
        otherSeatingSettings.SeatDisplayOrder = SeatDisplayOrder;
        otherSeatingSettings.SeatDisplayScrollSpeed = SeatDisplayScrollSpeed;
        otherSeatingSettings.SeatDisplayTextSize = SeatDisplayTextSize;
        otherSeatingSettings.SeatDisplayOutlineText = SeatDisplayOutlineText;
    }

    /// <summary>
    /// Built by the parameterless constructor, so it holds the ResetToDefaults values. The boolean
    /// fallbacks in ReadFromCsvFields read from it.
    /// </summary>
    public static readonly SeatingSettings Defaults = new();

    /// <summary>
    /// Accepts any field starting with "CustomTableName", including the bare prefix, plus exactly
    /// the names the switch in ReadFromCsvFields handles. A null field fails the assertion and
    /// returns false.
    /// </summary>
    public static bool IsCsvField(string field)
    {
        if (!XLog.AssertNotNull(field, nameof(field)))
        {
			return false;
        }
        if (field.StartsWith("CustomTableName"))
        {
            return true;
        }
        switch (field)
        {
            case nameof(SeatingOptionOn):
            case nameof(InitialTableCount):
            case nameof(SeatsPerTable):
            case nameof(InitialReservedSeats):
            case nameof(KeepPlayersInReservedSeats):
            case nameof(EnableTableBalancingWarnings):
            case nameof(TableIndexFormat):
            case nameof(SeatDisplayOrder):
            case nameof(SeatDisplaySetting):
            case nameof(SeatDisplayRecentMinutes):
            case nameof(SeatDisplayFullScreenBeforeStartOfGame):
            case nameof(SeatDisplayReplacePreviousNextBlinds):
            case nameof(SeatDisplayScrollSpeed):
            case nameof(SeatDisplayOutlineText):
            case nameof(SeatDisplayTextSize):
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// fields[0] is the setting name and fields[1] its value; a missing value becomes "", which
    /// fails parsing and takes the fallback. Returns true when the name is recognised, even if
    /// error was set, and false for a null or empty list or an unknown name. For example,
    /// ["SeatsPerTable", "15"] sets error to the 2-to-12 message, leaves SeatsPerTable at 9 and
    /// returns true.
    /// </summary>
    public bool ReadFromCsvFields(List<string> fields, out string error)
    {
        error = null;
        if (!XLog.AssertNotNull(fields, nameof(fields)))
        {
            return false;
        }
        if (!XLog.Assert(fields.Count >= 1, nameof(ReadFromCsvFields), nameof(ReadFromCsvFields)))
        {
            return false;
        }

        var field = fields[0];
        var value = fields.Count >= 2 ? fields[1] : "";
        // The suffix is the table number, so "CustomTableName3" writes key "Table3". A field that
        // is exactly "CustomTableName" skips this branch and reaches the switch default, returning
        // false.
        if (field.StartsWith("CustomTableName") && field.Length > "CustomTableName".Length)
        {
            if (!int.TryParse(field.Substring("CustomTableName".Length), out var tableNum))
            {
                error = "Invalid CustomTableName definition";
            }
            else if (tableNum < 0 || tableNum > 25)
            {
                error = "Invalid CustomTableName definition (table number must be from 1 to 25)";
            }
            else if (!string.IsNullOrEmpty(value))
            {
                // Names are cut to 50 characters. An empty value leaves any existing name for that
                // table unchanged.
                if (value.Length > 50)
                {
                    value = value.Substring(0, 50);
                }
                CustomTableNames[$"Table{tableNum}"] = value;
            }
            return true;
        }

        switch (field)
        {
            case nameof(SeatingOptionOn):
                // TryParse writes straight into the field and sets it to false on failure, so the
                // fallback from Defaults must follow.
                if (!bool.TryParse(value, out SeatingOptionOn))
                {
                    error = "Invalid SeatingOptionOn definition";
                    SeatingOptionOn = Defaults.SeatingOptionOn;
                }
                break;

            case nameof(InitialTableCount):
                if (!int.TryParse(value, out InitialTableCount))
                {
                    error = "Invalid InitialTableCount definition";
                    InitialTableCount = 3;
                }
                else if (InitialTableCount < 1 || InitialTableCount > 25)
                {
                    error = "Invalid InitialTableCount value (must be from 1 to 25)";
                    InitialTableCount = 3;
                }
                break;

            case nameof(SeatsPerTable):
                if (!int.TryParse(value, out SeatsPerTable))
                {
                    error = "Invalid SeatsPerTable definition";
                    SeatsPerTable = 9;
                }
                else if (SeatsPerTable < 2 || SeatsPerTable > 12)
                {
                    error = "Invalid SeatsPerTable value (must be from 2 to 12)";
                    SeatsPerTable = 9;
                }
                break;

            case nameof(InitialReservedSeats):
                // Receives the whole field list, including the name in fields[0], not just value.
                // The result is assigned even when an error is reported.
                InitialReservedSeats = TableSeat.FromCsvList(fields, out var reservedSeatError);
                if (!string.IsNullOrEmpty(reservedSeatError))
                {
                    error = reservedSeatError;
                }
                break;

            case nameof(KeepPlayersInReservedSeats):
                if (!bool.TryParse(value, out KeepPlayersInReservedSeats))
                {
                    error = "Invalid KeepPlayersInReservedSeats definition";
                    KeepPlayersInReservedSeats = Defaults.KeepPlayersInReservedSeats;
                }
                break;

            case nameof(EnableTableBalancingWarnings):
                if (!bool.TryParse(value, out EnableTableBalancingWarnings))
                {
                    error = "Invalid EnableTableBalancingWarnings definition";
                    EnableTableBalancingWarnings = Defaults.EnableTableBalancingWarnings;
                }
                break;

            case nameof(TableIndexFormat):
                if (!Enum.TryParse(value, out TableIndexFormat))
                {
                    error = "Invalid TableIndexFormat definition";
                    TableIndexFormat = TableIndexFormat.Numbers;
                }
                break;

            case nameof(SeatDisplaySetting):
                // Enum.TryParse here is case-sensitive and also accepts numeric text, so a number
                // that is not a defined member is stored and later reaches the default branch of
                // GetSeatingDisplayInfoText.
                if (!Enum.TryParse(value, out SeatDisplaySetting))
                {
                    error = "Invalid SeatDisplaySetting definition";
                    SeatDisplaySetting = SeatDisplaySetting.All;
                }
                break;

            case nameof(SeatDisplayRecentMinutes):
                if (!int.TryParse(value, out SeatDisplayRecentMinutes))
                {
                    error = "Invalid SeatDisplayRecentMinutes definition";
                    SeatDisplayRecentMinutes = 5;
                }
                else if (SeatDisplayRecentMinutes < 1 || SeatDisplayRecentMinutes > 60)
                {
                    error = "Invalid SeatDisplayRecentMinutes value (must be from 1 to 60)";
                    SeatDisplayRecentMinutes = 5;
                }
                break;

            case nameof(SeatDisplayFullScreenBeforeStartOfGame):
                if (!bool.TryParse(value, out SeatDisplayFullScreenBeforeStartOfGame))
                {
                    error = "Invalid SeatDisplayFullScreenBeforeStartOfGame definition";
                    SeatDisplayFullScreenBeforeStartOfGame = false;
                }
                break;

            case nameof(SeatDisplayReplacePreviousNextBlinds):
                if (!bool.TryParse(value, out SeatDisplayReplacePreviousNextBlinds))
                {
                    error = "Invalid SeatDisplayReplacePreviousNextBlinds definition";
                    SeatDisplayReplacePreviousNextBlinds = false;
                }
                break;

            case nameof(SeatDisplayOrder):
                if (!Enum.TryParse(value, out SeatDisplayOrder))
                {
                    error = "Invalid SeatDisplayOrder definition";
                    SeatDisplayOrder = SeatDisplayOrder.TableSeat;
                }
                break;

            case nameof(SeatDisplayScrollSpeed):
                if (!int.TryParse(value, out SeatDisplayScrollSpeed))
                {
                    error = "Invalid SeatDisplayScrollSpeed definition";
                    SeatDisplayScrollSpeed = 3;
                }
                else if (SeatDisplayScrollSpeed < 1 || SeatDisplayScrollSpeed > 5)
                {
                    error = "Invalid SeatDisplayScrollSpeed value (must be from 1 to 5)";
                    SeatDisplayScrollSpeed = 3;
                }
                break;

            case nameof(SeatDisplayTextSize):
                if (!int.TryParse(value, out SeatDisplayTextSize))
                {
                    error = "Invalid SeatDisplayTextSize definition";
                    SeatDisplayTextSize = 3;
                }
                else if (SeatDisplayTextSize < 1 || SeatDisplayTextSize > 5)
                {
                    error = "Invalid SeatDisplayTextSize value (must be from 1 to 5)";
                    SeatDisplayTextSize = 3;
                }
                break;

            case nameof(SeatDisplayOutlineText):
                if (!bool.TryParse(value, out SeatDisplayOutlineText))
                {
                    error = "Invalid SeatDisplayOutlineText definition";
                    SeatDisplayOutlineText = false;
                }
                break;

            default:
                // Unknown names are left for other parsers, with error still null.
                return false;
        }

        return true;
    }
}
