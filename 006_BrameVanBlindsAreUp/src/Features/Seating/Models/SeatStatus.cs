/*
 * Tracks one seat at a table: who sits there, who is tentatively placed there during table
 * balancing, and whether it is reserved. When SeatedPlayerStatus changes, the seat drops its
 * handlers from the old PlayerStatus and its Player and attaches them to the new ones. Those
 * handlers refresh the cached display names and tell the owning TableStatus through
 * OnSeatedPlayerChanged. Static comparison methods let callers sort seat lists by table/seat or by
 * player name.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Seating.Models;

public class SeatStatus : XObject // Either a reserved seat or a player's seat
{
    public readonly TableStatus Table;
    public readonly TableSeat Seat;

    /// <summary>
    /// The PlayerStatus whose events this seat is subscribed to. It is needed because by the time
    /// the change hook runs, SeatedPlayerStatus already holds the new value, so the old one must be
    /// kept here to unsubscribe from it.
    /// </summary>
    private PlayerStatus _seatedPlayerStatus;

    public SeatStatus(TableStatus tableStatus, TableSeat seat)
    {
        Table = tableStatus;
        Seat = seat;
        // TableSeatNumber is a cached copy of Seat.ToShortString(); it is only refreshed by
        // calling UpdateTableSeatNumber again.
        UpdateTableSeatNumber();
    }

    public int TableNum => Table.TableNum;
    public int SeatNum => Seat.SeatNum;
    public bool IsNoSeat => Seat.IsNoSeat;

    public string TableSeatNumber
    {
        get => GetString("", nameof(TableSeatNumber));
        private set => Set(value, nameof(TableSeatNumber));
    }

    public void UpdateTableSeatNumber()
    {
        TableSeatNumber = Seat.ToShortString();
    }

    public PlayerStatus SeatedPlayerStatus
    {
        get => Get<PlayerStatus>(null, nameof(SeatedPlayerStatus));
        set => Set(value, nameof(SeatedPlayerStatus));
    }

    // tentative seated player status for table balancing
    public PlayerStatus TentativeSeatedPlayerStatus
    {
        get => Get<PlayerStatus>(null, nameof(TentativeSeatedPlayerStatus));
        set => Set(value, nameof(TentativeSeatedPlayerStatus));
    }

    public string PlayerDisplayName
    {
        get => GetString("", nameof(PlayerDisplayName));
        private set => Set(value, nameof(PlayerDisplayName));
    }

    public string PlayerAllNames
    {
        get => GetString("", nameof(PlayerAllNames));
        private set => Set(value, nameof(PlayerAllNames));
    }

    /// <summary>
    /// Yields 0 when the seat is free.
    /// </summary>
    public int SeatedPlayerId => SeatedPlayerStatus?.PlayerId ?? 0;
    public bool IsFreeSeat => SeatedPlayerStatus == null;
    public bool IsOccupiedSeat => SeatedPlayerStatus != null;
    public bool IsTentativeSeat => TentativeSeatedPlayerStatus != null; // for table balancing
    /// <summary>
    /// Both IsOccupiedByPlayer and IsOccupiedByNonPlayer are false for a free seat, so neither is
    /// simply the negation of the other.
    /// </summary>
    public bool IsOccupiedByPlayer => SeatedPlayerStatus?.IsInTournament == true;
    public bool IsOccupiedByNonPlayer => SeatedPlayerStatus?.NotInTournament == true;
    public bool IsReservedSeat
    {
        get => Get(false, nameof(IsReservedSeat));
        set => Set(value, nameof(IsReservedSeat));
    }

    /// <summary>
    /// Clears only the seated player, while Reset also clears the tentative player and the reserved
    /// flag.
    /// </summary>
    public void UnseatPlayer()
    {
        SeatedPlayerStatus = null;
    }

    public void Reset()
    {
        SeatedPlayerStatus = null;
        TentativeSeatedPlayerStatus = null;
        IsReservedSeat = false;
    }

    public override string ToString()
    {
        if (IsOccupiedSeat)
        {
            return TableSeatNumber + " (" + PlayerDisplayName + ")";
        }
        return TableSeatNumber ?? "";
    }

    public static int SortOrderById(SeatStatus a, SeatStatus b)       // static compare function for sorting SeatStatus lists in table/seat valid text display order
    {
        return a.Seat.Id.CompareTo(b.Seat.Id);
    }

    /// <summary>
    /// Seats whose player has a name sort first, alphabetically, and the rest follow in seat-id
    /// order. For example, seats holding "Bo", nobody and "Al" sort as Al, Bo, then the empty seat.
    /// </summary>
    public static int SortOrderByPlayerName(SeatStatus a, SeatStatus b)      // static compare function for sorting SeatStatus lists in player first/last name display order
    {
        // Uses the Player's own DisplayName, not PlayerDisplayName, so non-players are sorted
        // without their surrounding parentheses.
        var aPlayerName = a.SeatedPlayerStatus?.GetPlayerOrNull()?.DisplayName;
        var bPlayerName = b.SeatedPlayerStatus?.GetPlayerOrNull()?.DisplayName;
        if (aPlayerName != null && bPlayerName != null)
        {
            return aPlayerName.CompareTo(bPlayerName);
        }
        if (aPlayerName != null)
        {
            return -1;
        }
        if (bPlayerName != null)
        {
            return 1;
        }
        return a.Seat.Id.CompareTo(b.Seat.Id);
    }

    /// <summary>
    /// Any unlisted SeatDisplayOrder value falls back to table/seat order.
    /// </summary>
    public static Comparison<SeatStatus> GetSortOrder(SeatDisplayOrder seatDisplayOrder)
    {
        switch (seatDisplayOrder)
        {
            case SeatDisplayOrder.TableSeat: return SortOrderById;
            case SeatDisplayOrder.PlayerName: return SortOrderByPlayerName;
            default: return SortOrderById;
        }
    }

    /// <summary>
    /// Only a SeatedPlayerStatus notification rewires the player subscriptions; every other
    /// property just takes the base behaviour.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(SeatedPlayerStatus))
        {
            OnSeatedPlayerStatusChanged();
        }
    }

    private void OnSeatedPlayerStatusChanged()
    {
        // Unsubscribe from the previous status and its player first, so a status that was replaced
        // no longer updates this seat.
        if (_seatedPlayerStatus != null)
        {
            _seatedPlayerStatus.PropertyChanged -= _seatedPlayerStatus_PropertyChanged;
            if (_seatedPlayerStatus.GetPlayerOrNull() != null)
            {
                _seatedPlayerStatus.GetPlayerOrNull().PropertyChanged -= Player_PropertyChanged;
            }
        }

        _seatedPlayerStatus = SeatedPlayerStatus;

        if (_seatedPlayerStatus != null)
        {
            _seatedPlayerStatus.PropertyChanged += _seatedPlayerStatus_PropertyChanged;
            if (_seatedPlayerStatus.GetPlayerOrNull() != null)
            {
                _seatedPlayerStatus.GetPlayerOrNull().PropertyChanged += Player_PropertyChanged;
            }
        }

        UpdatePlayerDisplayNames();
        Table?.OnSeatedPlayerChanged(this, _seatedPlayerStatus?.GetPlayerOrNull());
    }

    /// <summary>
    /// Only entry, knockout and rebuy count changes matter here; the table is notified as well as
    /// the names being rebuilt.
    /// </summary>
    private void _seatedPlayerStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PlayerStatus.EntryCount) || e.PropertyName == nameof(PlayerStatus.KnockoutCount) || e.PropertyName == nameof(PlayerStatus.RebuyCount))
        {
            UpdatePlayerDisplayNames();
            Table?.OnSeatedPlayerChanged(this, _seatedPlayerStatus?.GetPlayerOrNull());
        }
    }

    /// <summary>
    /// Name changes only rebuild this seat's names; the table is not notified.
    /// </summary>
    private void Player_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Player.Nickname) || e.PropertyName == nameof(Player.FirstName) || e.PropertyName == nameof(Player.LastName))
        {
            UpdatePlayerDisplayNames();
        }
    }

    private void UpdatePlayerDisplayNames()
    {
        if (_seatedPlayerStatus != null)
        {
            if (_seatedPlayerStatus.IsInTournament)
            {
                PlayerDisplayName = _seatedPlayerStatus.DisplayName?.Trim();
            }
            else
            {
                // A seated non-player is shown in parentheses, e.g. "Ann " becomes "(Ann)".
                PlayerDisplayName = "(" + _seatedPlayerStatus.DisplayName?.Trim() + ")";
            }

            PlayerAllNames = _seatedPlayerStatus.GetPlayerOrNull()?.GetAllNames() ?? "";
        }
    }

    /// <summary>
    /// Applies the same parentheses rule as PlayerDisplayName but uses the requested name format.
    /// Returns "" when no one is seated or no player is found.
    /// </summary>
    public string FormatPlayerName(PlayerNameFormat playerNameFormat)
    {
        if (_seatedPlayerStatus != null)
        {
            var displayName = _seatedPlayerStatus.GetPlayer()?.GetDisplayName(playerNameFormat) ?? "";
            if (_seatedPlayerStatus.IsInTournament)
            {
                return displayName;
            }
            else
            {
                return "(" + displayName + ")";
            }
        }
        return "";
    }
}

/// <summary>
/// Seat object for TableSeat.NoSeat, attached to a new TableStatus numbered 0; its ToString ignores
/// any player and returns fixed text.
/// </summary>
public class SeatStatusNoSeat : SeatStatus
{
    public SeatStatusNoSeat()
        : base(new TableStatus(0), TableSeat.NoSeat)
    {
        TentativeSeatedPlayerStatus = null;
    }

    public override string ToString()
    {
        return "(No Seat)";
    }
}
