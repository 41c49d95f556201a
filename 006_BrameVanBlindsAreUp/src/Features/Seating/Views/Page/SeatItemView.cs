/*
 * Shows one seat as a row with its number and the name of whoever sits there, and passes clicks on
 * it to its table. Setting Seat rebinds the view to that seat's properties, and a change of seated
 * player rebinds it to that player's DisplayName. Every path ends in UpdateView, which picks the
 * text, color and weight from the tentative player, the seated player and the reserved flag.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib;
using XLib.Drawing;
using XLib.Localization;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Page
{
  public class SeatItemView : XTableLayoutView
  {
    public static readonly XColor NormalSeatBackColor = XColor.White;
    public static readonly XColor ReservedSeatBackColor = XColor.Beige;

    private SeatStatus _seat;

    private XTextView _txtSeatNum;
    private XTextView _txtPlayerName;


    private PlayerStatus _playerStatus;
    private Player _player;


    /// <summary>
    /// The Seat binding is made before the first assignment, so the seat passed in goes through
    /// OnSeatChanged like any later one.
    /// </summary>
    public SeatItemView(SeatStatus status)
    {
      CreateSeatItemView();

      Bind(nameof(Seat), OnSeatChanged);
      Seat = status;
    }


    public SeatStatus Seat
    {
      get { return Get<SeatStatus>(); }
      set { Set(value); }
    }


    private void CreateSeatItemView()
    {
      BackColor = NormalSeatBackColor;
      Borders = new XThickness(1, 0, 1, 1);
      BorderColor = XColors.LightGray;

      _txtSeatNum = new XTextView();
      _txtSeatNum.TextAlign = XContentAlignment.MiddleCenter;

      _txtSeatNum.Borders = new XThickness(0, 0, 1, 0);
      _txtSeatNum.BorderColor = XColors.LightGray;
      _txtSeatNum.Padding = new XThickness(10, 5);

      _txtPlayerName = new XTextView();
      _txtPlayerName.Padding = new XThickness(5, 5);

      SetCellView(0, 0, _txtSeatNum, XContentAlignment.Fill);
      SetCellView(0, 1, _txtPlayerName, XContentAlignment.MiddleLeft);
      SetColumnWidths(-1, -2);
    }


    /// <summary>
    /// Detaches from the previous seat before binding the new one, so a reused view stops reacting
    /// to a seat it no longer shows. Ending with OnSeatedPlayerStatusChanged refreshes the player
    /// and the text even for a null seat.
    /// </summary>
    private void OnSeatChanged()
    {
      if (_seat != null)
      {
        UnbindFromSource(_seat);
      }

      _seat = Seat;

      if (_seat != null)
      {
        _txtSeatNum.Text = _seat.SeatNum.ToString();

        Bind(_seat, nameof(_seat.SeatedPlayerStatus), OnSeatedPlayerStatusChanged);
        Bind(_seat, nameof(_seat.TentativeSeatedPlayerStatus), OnTentativeSeatedPlayerStatusChanged);
        Bind(_seat, nameof(_seat.IsReservedSeat), UpdateView);
      }
      else
      {
        _txtSeatNum.Text = "";
      }


      OnSeatedPlayerStatusChanged();
    }


    private void OnSeatedPlayerStatusChanged()
    {
      _playerStatus = _seat?.SeatedPlayerStatus;

      OnPlayerChanged();
    }


    private void OnTentativeSeatedPlayerStatusChanged()
    {
      UpdateView();
    }


    /// <summary>
    /// The same rebinding rule applies to the player: the old player's DisplayName binding goes
    /// first, then UpdateView runs through OnPlayerDisplayNameChanged.
    /// </summary>
    private void OnPlayerChanged()
    {
      if (_player != null)
      {
        UnbindFromSource(_player);
      }

      _player = _playerStatus?.GetPlayerOrNull();
      if (_player != null)
      {
        Bind(_player, nameof(_player.DisplayName), OnPlayerDisplayNameChanged);
      }

      OnPlayerDisplayNameChanged();
    }



    private void OnPlayerDisplayNameChanged()
    {
      UpdateView();
    }


    /// <summary>
    /// A tentative player wins and is shown bold. Failing that, a seat with no player shows a gray
    /// placeholder, '(reserved)' or '(empty)'. Otherwise the seated player's name is shown. In
    /// every case the name cell's background marks reserved seats.
    /// </summary>
    private void UpdateView()
    {
      bool isReservedSeat = (_seat != null && _seat.IsReservedSeat);

      var tentativePlayer = _seat?.TentativeSeatedPlayerStatus?.GetPlayer();


      if (tentativePlayer != null)
      {
        _txtPlayerName.Text = tentativePlayer.DisplayName ?? "";
        _txtPlayerName.ForeColor = XPlatform.NativeViews.DefaultTextColor;
        _txtPlayerName.BoldFont = true;
      }
      else if (_player == null)
      {
        _txtPlayerName.Text = isReservedSeat ? "(reserved)" : "(empty)";
        _txtPlayerName.ForeColor = XColors.LightGray;
        _txtPlayerName.BoldFont = false;
      }
      else
      {
        _txtPlayerName.Text = _player.DisplayName;
        _txtPlayerName.ForeColor = XPlatform.NativeViews.DefaultTextColor;
        _txtPlayerName.BoldFont = false;
      }



      _txtPlayerName.BackColor = isReservedSeat ? ReservedSeatBackColor : NormalSeatBackColor;
    }


    protected override void OnClick(XViewUIEventArgs e)
    {
      base.OnClick(e);

      // A view cleared by its table has no seat; the click is then logged and ignored.
      if (!XLog.AssertNotNull(_seat, nameof(_seat), nameof(OnClick)))
        return;

      _seat?.Table.OnSeatClicked(_seat);
    }
  }
}
