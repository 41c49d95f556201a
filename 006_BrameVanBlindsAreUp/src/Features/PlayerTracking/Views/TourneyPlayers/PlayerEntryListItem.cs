/*
 * Renders one player entry as a list row. Row 0 holds the player flags, row 1 a nested table with
 * an optional checkbox, the name and a seat badge, and row 2 a stats row added once counts exist.
 * The constructor subscribes to PlayerStatus.PlayerStatusUpdated, the Seat property and
 * PlayerEntry.PropertyChanged, so Dispose must be called to drop these handlers and release the
 * child views. The name colour reflects whether the entry is in the tournament or knocked out. The
 * seat badge and stats appear only for the player's latest entry. CompareTo orders items by
 * Player.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Features.Players.Models;

using BrameVan.BlindsAreUp.Features.Players.Views;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;

public class PlayerEntryListItem : XTableLayoutView, IDisposable
{
    private XTableLayoutView _chkboxNameLayout;
    public readonly PlayerEntry PlayerEntry;
    public readonly PlayerStatus PlayerStatus;
    public readonly Player Player;

    // constructor
    public PlayerEntryListItem(PlayerEntry playerEntry, bool supportSelectionCheckbox)
    {
        PlayerEntry = playerEntry;
        PlayerStatus = playerEntry.PlayerStatus;
        // GetPlayer is used rather than GetPlayerOrNull, so the entry's status is expected to
        // resolve to a player.
        Player = playerEntry.PlayerStatus.GetPlayer();

        Name = "#" + Player.DisplayName;

        // These properties are set before the child views are built, so the bindings in
        // CreateCheckboxLayout start from these values.
        SupportSelectionCheckbox = supportSelectionCheckbox;

        ShowSelectionCheckbox = false;
        IsChecked = false;

        // create views

        // PlayerView (Left)
        XView playerFlags = new PlayerFlagsIndicatorView(Player.Flags);

        // checkbox + playerNameView
        _chkboxNameLayout = new XTableLayoutView();
        _chkboxNameLayout.SetCellView(0, 0, CreateCheckboxLayout(), XContentAlignment.MiddleLeft);
        _chkboxNameLayout.SetCellView(0, 1, CreatePlayerNameView(), XContentAlignment.MiddleLeft);
        // Column 2 stays empty until OnPlayerStatusSeatChanged places a seat badge there.
        _chkboxNameLayout.SetCellView(0, 2, null); // reserved for TableSeat

        _chkboxNameLayout.SetColumnWidths(new[] { -1f, -2f, -1f });
        _chkboxNameLayout.Padding = new XThickness(0, 0, 0, 0);

        SetCellView(0, 0, playerFlags);
        SetCellView(1, 0, _chkboxNameLayout);

        PlayerStatus.PlayerStatusUpdated += OnPlayerStatusUpdated;
        Bind(PlayerStatus, "Seat", OnPlayerStatusSeatChanged);
        // Called once by hand so a stats row appears immediately when counts already exist.
        OnPlayerStatusUpdated();

        // The Seat binding is not run here, so an existing seat is shown by calling the handler
        // directly.
        if (PlayerStatus.HasSeat)
            OnPlayerStatusSeatChanged();
    }

    public void Dispose()
    {
        // Without removing these handlers, PlayerStatus and PlayerEntry would keep this item alive
        // and keep updating a discarded view.
        PlayerStatus.PlayerStatusUpdated -= OnPlayerStatusUpdated;
        PlayerEntry.PropertyChanged -= PlayerEntry_PropertyChanged;

        if (_playerNameView != null)
        {
            _playerNameView.RightClickLongPress -= _playerNameView_RightClickLongPress;
        }

        _playerNameView?.Dispose();
        _statsRow?.Dispose();
        // UnbindAll drops the Bind and BindAndRunNow subscriptions made in the constructor and
        // CreateCheckboxLayout.
        UnbindAll();
        Clear();
    }

    // ---- Properties ----

    public bool SupportSelectionCheckbox
    {
        get { return GetBool(false); }
        set { Set(value); }
    }

    public bool ShowSelectionCheckbox
    {
        get { return GetBool(false); }
        set { Set(value); }
    }

    public bool IsChecked
    {
        get { return GetBool(false); }
        set { Set(value); }
    }

    private XView CreateCheckboxLayout()
    {
        var chkSelect = new XCheckboxView();
        chkSelect.Checked = false;
        chkSelect.PaddingAll = 0;
        chkSelect.MarginsAll = 0;
        // Toggling the checkbox writes IsChecked on this item.
        chkSelect.BindToSource("Checked", this, "IsChecked");

        var chkboxLayout = new XTableLayoutView();
        chkboxLayout.Padding = new XThickness(6, 3, 0, 9);
        chkboxLayout.SetCellView(0, 0, chkSelect, XContentAlignment.MiddleCenter);
        // ShowSelectionCheckbox drives visibility. When selection is not supported, the hidden
        // checkbox takes no space. When it is supported but hidden, it keeps its space so names
        // stay aligned across rows.
        Bind(this, "ShowSelectionCheckbox", chkboxLayout, "Visible", XObjectBindingType.OneWayToTarget, null);
        BindAndRunNow("SupportSelectionCheckbox", () =>
        {
            chkboxLayout.GoneWhenNotVisible = !SupportSelectionCheckbox;
        });

        // A click on the padding around the checkbox toggles it. The origin check stops a click on
        // the checkbox itself from being toggled twice, and Handled=false lets the click keep
        // propagating.
        chkboxLayout.Click += (s, e) =>
        {
            if (e.OriginatingView == chkboxLayout)
                chkSelect.Checked = !chkSelect.Checked;
            e.Handled = false;
        };
        return chkboxLayout;
    }

    private XView CreatePlayerNameView()
    {
        // name1, name2
        _playerNameView = new PlayerNameView(
            Player, Player.PlayerId, "", PlayerEntry, true);
        _playerNameView.WidthFillParent = true;
        _playerNameView.Padding = new XThickness(6, 0, 0, 9);
        PlayerEntry.PropertyChanged += PlayerEntry_PropertyChanged;

        _playerNameView.EnableLongPressDetection = true;
        _playerNameView.RightClickLongPress += _playerNameView_RightClickLongPress;

        // Sets the initial colour. Later changes come through PlayerEntry_PropertyChanged, which
        // reacts to any property change.
        UpdatePlayerNameColor();
        return _playerNameView;
    }

    private void _playerNameView_RightClickLongPress(object sender, XViewUIEventArgs e)
    {
        NotifyRightClickLongPress();
    }

    private void PlayerEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        UpdatePlayerNameColor();
    }

    /// <summary>
    /// In-tournament entries get a bold name in the player action colour, and knocked-out entries
    /// get the knockout colour. All others get black and gray.
    /// </summary>
    private void UpdatePlayerNameColor()
    {
        if (PlayerEntry.IsInTournament)
        {
            _playerNameView.Name1Bold = true;
            _playerNameView.Name1Color = PlayerTrackingAction.ActionPlayer.ActionTextColor;
            _playerNameView.Name2Color = PlayerTrackingAction.ActionPlayer.ActionTextColor;
        }
        else if (PlayerEntry.IsKnockedOut)
        {
            _playerNameView.Name1Bold = false;
            _playerNameView.Name1Color = PlayerTrackingAction.ActionKnockout.ActionTextColor;
            _playerNameView.Name2Color = PlayerTrackingAction.ActionKnockout.ActionTextColor;
        }
        else
        {
            _playerNameView.Name1Bold = false;
            _playerNameView.Name1Color = Color.Black;
            _playerNameView.Name2Color = Color.Gray;
        }
    }

    private XTextView _txtSeatNum;
    private PlayerNameView _playerNameView;
    private PlayerEntryStatsRow _statsRow;

    /// <summary>
    /// Created on first use and reused, so seat changes only swap its text and placement.
    /// </summary>
    private XTextView GetSeatNumView()
    {
        if (_txtSeatNum == null)
        {
            _txtSeatNum = new XTextView();
            // The seat badge uses 80% of the default font size.
            _txtSeatNum.FontSize = _txtSeatNum.FontSize * 0.8f;
            _txtSeatNum.BordersAll = 1;
            _txtSeatNum.BorderColor = Color.Gray;
            _txtSeatNum.BorderCornerRadius = 3;
            _txtSeatNum.Padding = new XThickness(3, 0);
            _txtSeatNum.Margins = new XThickness(5, 3, 5, 0);
        }
        return _txtSeatNum;
    }

    private void OnPlayerStatusSeatChanged()
    {
        TableSeat seat = PlayerStatus.Seat;
        // The badge is shown only for a real seat on the player's latest entry. In every other
        // case the cell is cleared.
        if (seat.IsNoSeat || !PlayerEntry.IsLatestEntry)
        {
            _chkboxNameLayout.SetCellView(0, 2, null);
        }
        else
        {
            XTextView txtSeatNum = GetSeatNumView();
            txtSeatNum.Text = seat.ToShortString();
            _chkboxNameLayout.SetCellView(0, 2, txtSeatNum, XContentAlignment.TopRight);
        }
    }

    /// <summary>
    /// This only refreshes the text of a badge that already exists. It never adds or removes the
    /// badge.
    /// </summary>
    public void UpdateTableSeatText()
    {
        if (_txtSeatNum != null)
            _txtSeatNum.Text = PlayerStatus.Seat.ToShortString();
    }

    private XView CreatePlayerStatsView()
    {
        _statsRow = new PlayerEntryStatsRow(PlayerEntry, true);
        _statsRow.Padding = new XThickness(6, 0, 0, 3);
        return _statsRow;
    }

    private void OnPlayerStatusUpdated()
    {
        // The stats row is created at most once, the first time counts exist on the latest entry,
        // and is never removed afterwards.
        if (PlayerStatus.HasAnyCounts && PlayerEntry.IsLatestEntry && _statsRow == null)
        {
            SetCellView(2, 0, CreatePlayerStatsView());
        }
    }

    // for sorting, e.g. in ListView
    public override int CompareTo(XView a)
    {
        // Any view that is not a PlayerEntryListItem, such as a header item, makes this return 1,
        // so that view sorts before this item.
        Player? playerStatus = (a as PlayerEntryListItem)?.Player;
        if (playerStatus == null)
            return 1; // show PlayerEntryListHeaderItem first 
        return Player.CompareTo(playerStatus);
    }
}
