/*
 * Displays one table seat as a row with a seat-number cell and a player-name cell, plus a
 * select-seat button and a go-to-player icon that are created the first time they are shown.
 * Assigning Seat starts a chain: OnSeatChanged rebinds to the seat, OnSeatedPlayerStatusChanged
 * rebinds to its seated player status, OnPlayerChanged rebinds to that player, and each step ends
 * by moving to the next, so UpdateView runs with every cached field current. Any watched change,
 * whether from the seat, the player status, the player or this view's own flags, ends in
 * UpdateView, which recomputes text, colours and button visibility. Clicks are passed out as
 * events carrying the seat.
 */
using System;
using System.Drawing;

using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;

using XLib;
using XLib.Drawing;
using XLib.Views;
using static XLib.XPlatform;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails
{
    // A view showing one seat of a table
    public class SeatItemView : XTableLayoutView
    {
        public static readonly Color ActiveSeatBackColor  = TableStatusView.ActiveTableBackColor;
        public static readonly Color ReservedSeatBackColor  = TableStatusView.ReservedTableBackColor;
        public static readonly Color SelectedSeatBackColor  = Color.LightSteelBlue;

        /// <summary>
        /// Each of these events is raised with the current Seat; the number and name events are
        /// skipped while Seat is null.
        /// </summary>
        public event Action<SeatStatus> SeatNumClicked;
        public event Action<SeatStatus> PlayerNameClicked;
        public event Action<SeatStatus> SelectSeatButtonClicked;

        public SeatItemView(SeatStatus seat)
        {
            CreateView();
            // The selection state is set here, before the bindings below are registered;
            // OnIsSelectedChanged then only changes the normal back colour.
            IsSelected = false;

            // Bind properties
            Bind(nameof(Seat), OnSeatChanged);
            // Seat is assigned only after every handler is registered, so the first assignment can
            // run the whole rebinding chain.
            Bind(nameof(IsSelected), OnIsSelectedChanged);
            Bind(nameof(IsPlayerCurrentSeat), OnIsPlayerCurrentSeatChanged);
            Bind(nameof(EnableSeatSelection), OnEnableFreeSeatSelectionChanged);
            Bind(nameof(EnablePlayerActionButtons), OnEnablePlayerActionButtonsChanged);

            // Set bindable properties
            Seat = seat;
        }

        // Bindable properties
        public SeatStatus Seat { get => Get<SeatStatus>(null); set => Set(value); }
        public bool IsSelected { get => GetBool(false); set => Set(value); }
        public bool IsPlayerCurrentSeat { get => GetBool(false); set => Set(value); }
        public bool EnableSeatSelection { get => GetBool(false); set => Set(value); }
        public bool EnablePlayerActionButtons { get => GetBool(false); set => Set(value); }

        private void CreateView()
        {
            // The button behaviour styles give the whole row its back colour.
            // HidePlayerActionButtons and ShowPlayerActionButtonsIfEnabled later turn these styles
            // on or off.
            _buttonBehaviourStyles = new XButtonBehaviourStyles(this);
            _buttonBehaviourStyles.NormalBackColor = ActiveSeatBackColor;
            Borders = new XThickness(1, 0, 1, 1);
            BorderColor = Color.LightGray;

            _txtSeatNum = new XTextView();
            _txtSeatNum.TextAlign = XContentAlignment.MiddleCenter;
            _txtSeatNum.Borders = new XThickness(0, 0, 1, 0);
            _txtSeatNum.BorderColor = Color.LightGray;
            _txtSeatNum.Padding = new XThickness(10, 8);
            _txtSeatNum.Click += (s, e) => OnSeatNumClicked();

            _txtPlayerName = new XTextView();
            _txtPlayerName.Padding = new XThickness(5, 8);
            _txtPlayerName.Click += (s, e) => OnPlayerNameClicked();

            SetCellView(0, 0, _txtSeatNum, XContentAlignment.Fill);
            SetCellView(0, 1, _txtPlayerName, XContentAlignment.Fill);
            SetColumnWidths(-1, -2);
        }

        /// <summary>
        /// Releases the text binding and the property bindings held on the previous seat before
        /// binding the new one. A null Seat clears the number and still runs the player step, which
        /// then leaves the row showing "Free".
        /// </summary>
        private void OnSeatChanged()
        {
            if (_seat != null)
            {
                _txtSeatNum.UnbindFromSource(_seat);
                UnbindFromSource(_seat);
            }

            _seat = Seat;

            if (_seat != null)
            {
                _txtSeatNum.BindTextTo(_seat, nameof(_seat.TableSeatNumber));
                // Changes to the seated or tentative player and to the reserved flag each end in
                // UpdateView.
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

        /// <summary>
        /// Same unbind-then-bind pattern one level down. A change to EntryCount only triggers a
        /// redraw.
        /// </summary>
        private void OnSeatedPlayerStatusChanged()
        {
            if (_playerStatus != null)
            {
                UnbindFromSource(_playerStatus);
            }
            
            _playerStatus = _seat?.SeatedPlayerStatus;
            
            if (_playerStatus != null)
            {
                Bind(_playerStatus, nameof(_playerStatus.EntryCount), UpdateView);
            }

            OnPlayerChanged();
        }

        private void OnTentativeSeatedPlayerStatusChanged()
        {
            UpdateView();
        }

        /// <summary>
        /// GetPlayerOrNull may give null even when a status exists. In that case UpdateView treats
        /// the seat as unoccupied.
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
        /// Only the back colour of a normal, unpressed row depends on selection, so no full
        /// UpdateView is needed.
        /// </summary>
        private void OnIsSelectedChanged()
        {            
            _buttonBehaviourStyles.NormalBackColor = IsSelected ? SelectedSeatBackColor : ActiveSeatBackColor;
        }

        private void OnIsPlayerCurrentSeatChanged()
        {
            UpdateView();
        }

        private void OnEnableFreeSeatSelectionChanged()
        {
            UpdateView();
        }

        private void OnEnablePlayerActionButtonsChanged()
        {
            UpdateView();
        }

        /// <summary>
        /// A tentative player wins over the seated player. Otherwise, with no seated player the row
        /// shows "Reserved" or "Free" in grey. With a seated player it shows blue on the player's
        /// current seat, parentheses in dark red when the status says the player is not in the
        /// tournament, and default colours otherwise. For example, a seated player named P1 who is
        /// no longer in the tournament reads "(P1)".
        /// </summary>
        private void UpdateView()
        {
            var seat = _seat;
            var isReservedSeat = (seat != null && seat.IsReservedSeat);
            // Unlike the seated path, this path calls GetPlayer rather than GetPlayerOrNull.
            var player = seat?.TentativeSeatedPlayerStatus?.GetPlayer();
            if (player != null)
            {
                _txtSeatNum.ForeColor = (IsPlayerCurrentSeat) ? Color.Blue : NativeViews.DefaultTextColor;
                _txtPlayerName.Text = player.DisplayName ?? "";
                _txtPlayerName.ForeColor = Color.Green;
                _txtPlayerName.BoldFont = true;
                HidePlayerActionButtons();
            }
            else if (_player == null)
            {
                _txtSeatNum.ForeColor = NativeViews.DefaultTextColor;
                _txtPlayerName.Text = isReservedSeat ? "Reserved" : "Free";
                _txtPlayerName.ForeColor = Color.LightGray;
                _txtPlayerName.BoldFont = false;
                HidePlayerActionButtons();
            }
            else 
            {
                if (IsPlayerCurrentSeat)
                {
                    _txtSeatNum.ForeColor = Color.Blue;
                    _txtPlayerName.Text = _player.DisplayName;
                    _txtPlayerName.ForeColor = Color.Blue;
                }
                else if (XLog.AssertNotNull(_playerStatus, nameof(_playerStatus), nameof(UpdateView))
                    && !_playerStatus.IsInTournament)
                {
                    _txtSeatNum.ForeColor = NativeViews.DefaultTextColor;
                    _txtPlayerName.Text = $"({_player.DisplayName})";
                    _txtPlayerName.ForeColor = Color.DarkRed;
                }
                else
                {
                    _txtSeatNum.ForeColor = NativeViews.DefaultTextColor;
                    _txtPlayerName.Text = _player.DisplayName;
                    _txtPlayerName.ForeColor = NativeViews.DefaultTextColor;
                }
                _txtPlayerName.BoldFont = false;
                ShowPlayerActionButtonsIfEnabled();
            }

            // The reserved colour is applied to the seat-number cell in every case, after the
            // branches above.
            _txtSeatNum.BackColor = isReservedSeat ? ReservedSeatBackColor : Color.Transparent;
        }

        /// <summary>
        /// Hides the action buttons if they exist. It also makes the row react as a button only
        /// when seat selection is enabled, so free or tentative rows can be clicked only while
        /// selectable.
        /// </summary>
        private void HidePlayerActionButtons()
        {
            if (_btnSelectSeat != null)
            {
                _btnSelectSeat.Visible = false;
            }
            if (_imgGoToPlayer != null)
            {
                _imgGoToPlayer.Visible = false;
            }
            _buttonBehaviourStyles.Enabled = EnableSeatSelection;
        }

        /// <summary>
        /// Falls back to hiding when action buttons are disabled. Otherwise it builds the button in
        /// column 2 and the icon in column 3 once, then shows them. An occupied row with buttons is
        /// always clickable.
        /// </summary>
        private void ShowPlayerActionButtonsIfEnabled()
        {
            if (!EnablePlayerActionButtons) 
            {
                HidePlayerActionButtons();
                return;
            }

            if (_btnSelectSeat == null)
            {
                _btnSelectSeat = Theme2.NewSelectSeatButton();
                _btnSelectSeat.Click += (s, e) => OnPlayerSeatButtonClicked();
                SetCellView(0, 2, _btnSelectSeat, XContentAlignment.MiddleRight);
                SetColumnWidth(2, -1);
            }

            if (_imgGoToPlayer == null)
            {
                _imgGoToPlayer = new XImageView();
                _imgGoToPlayer.ImageDrawMethod = XIconDrawMethods.DrawIconCollapsed;
                // The icon raises the same event as clicking the player name.
                _imgGoToPlayer.Click += (s, e) => OnPlayerNameClicked();
                SetCellView(0, 3, _imgGoToPlayer, XContentAlignment.MiddleRight);
                SetColumnWidth(3, -1);
            }
            
            _btnSelectSeat.Visible = true;
            _imgGoToPlayer.Visible = true;

            _buttonBehaviourStyles.Enabled = true;
        }

        private void OnSeatNumClicked()
        {
            if (Seat != null)
            {
                SeatNumClicked?.Invoke(Seat);
            }
        }

        private void OnPlayerNameClicked()
        {
            if (Seat != null)
            {
                PlayerNameClicked?.Invoke(Seat);
            }
        }

        /// <summary>
        /// The button stays disabled for 1000 ms after each click, so repeated clicks within that
        /// second do not raise SelectSeatButtonClicked again. Unlike the other click handlers, it
        /// does not check Seat for null.
        /// </summary>
        private void OnPlayerSeatButtonClicked()
        {
            _btnSelectSeat.Enabled = false;
            SelectSeatButtonClicked?.Invoke(Seat);
            XObject.PostToUIThreadDelayed(() => _btnSelectSeat.Enabled = true, 
                1000);
        }


        /// <summary>
        /// Cached copies of the last bound seat, player status and player. They let each step
        /// unbind the old object after the bindable value has already changed.
        /// </summary>
        private SeatStatus _seat;
        private XTextView _txtSeatNum;
        private XTextView _txtPlayerName;
        private XCustomButton _btnSelectSeat;
        private XImageView _imgGoToPlayer;
        private XButtonBehaviourStyles _buttonBehaviourStyles;
        private PlayerStatus _playerStatus;
        private Player _player;
    }
} 
