/*
 * Builds one label for every seat at each active table of the current game and passes the list to
 * the base class's SelectFromAllOptions to pick num of them. When seating is off, it returns null
 * with an error message instead. Empty seats are included, labelled only with table and seat
 * number.
 */
using BrameVan.BlindsAreUp.Features.Seating.Models;


// ============================================================================
//
// The SeatsFromCurrentGameSelector class, defined in this file, provides the
// implementation of the "Selector" that allows the host to pick players at
// random from all seats that are currently occupied at the ongoing game.
//
// ============================================================================

namespace BrameVan.BlindsAreUp.Models.Tools.RandomSelector;

public class SeatsFromCurrentGameSelector : BaseSelector
{

    public SeatsFromCurrentGameSelector(RandomSelectorModel bt) : base(bt)
    {
    }
    #region Implement abstract members

    public override string TitleWithLineBreaks => "Seats from\nCurrent Game";
    public override string Description => "Select random active seats from the current game.";
    public override string SelectedItemNamePlural => "Seats";

    protected override List<string> Select(int num, out int totalOptions, out string errorMsg)
    {
        if (!BlindsModel.Seating.SeatingEnabled)
        {
            totalOptions = 0;
            errorMsg = "Seating is not enabled";
            return null;
        }
        var allOptions = new List<string>();
        foreach(var tableStatus in BlindsModel.Seating.Tables)
        {
            if (tableStatus.IsActive)
            {
                var tableName = BlindsModel.Seating.GetLongTableName(tableStatus.TableNum);
                foreach(var seatStatus in tableStatus.Seats)
                {
                    var seatName = $"{tableName} - Seat {seatStatus.SeatNum}";
                    // Example: a reserved seat held by player P builds "Reserved, P". An
                    // unreserved one builds ", P", which the Trim below cuts to "P", giving "T -
                    // Seat 3\n(P)" for table name T.
                    var playerStatus = "";
                    if (seatStatus.IsReservedSeat)
                        playerStatus += "Reserved";
                    // A non-player's display name has its parentheses stripped, so "(N)" becomes
                    // "N - not playing".
                    if (seatStatus.IsOccupiedByPlayer)
                        playerStatus += $", {seatStatus.PlayerDisplayName}";
                    else if (seatStatus.IsOccupiedByNonPlayer)
                        playerStatus += $", {seatStatus.PlayerDisplayName.Trim('(', ')')} - not playing";
                    if (playerStatus.Length > 0)
                        seatName += "\n(" + playerStatus.Trim(' ', ',') + ")";
                    allOptions.Add(seatName);
                }
            }
        }
        // totalOptions counts every listed seat, before any are picked.
        totalOptions = allOptions.Count;
        errorMsg = null;
        return SelectFromAllOptions(allOptions, num);
    }
    #endregion
}
