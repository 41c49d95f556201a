/*
 * Shows one row for an unseated or waiting player: a name label, a select-seat button and a go-to
 * image. The constructor binds PlayerStatus, ShowPlayerActionButtons and IsTentative to change
 * handlers that rebind the name, toggle the buttons and restyle the name. Clicks become
 * PlayerSeatButtonClicked or PlayerGoToButtonClicked events that carry the current PlayerStatus,
 * but only while action buttons are shown.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;
using static XLib.XPlatform;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails 
{
	public class UnseatedPlayerItemView : XTableLayoutView
	{
		public event System.Action<PlayerStatus> PlayerSeatButtonClicked;
		public event System.Action<PlayerStatus> PlayerGoToButtonClicked;

		XTextView  _txtPlayerName;
		/// <summary>
		/// Holds the previous PlayerStatus so its player's name binding can be removed when a new
		/// one arrives.
		/// </summary>
		PlayerStatus _playerStatus;
		XCustomButton _btnSelectSeat;
		XImageView _imgGoToPlayer;
		XButtonBehaviourStyles  _buttonBehaviourStyles;

		public UnseatedPlayerItemView() 
		{
			// The views must exist before the Bind calls, because every handler touches them.
			CreateView();

			Bind("PlayerStatus",        OnPlayerStatusChanged);
			Bind("ShowPlayerActionButtons", OnShowPlayerActionButtonsChanged);
			Bind("IsTentative",             OnIsTentativeChanged);
		}

		public PlayerStatus PlayerStatus 
		{
			get { return Get<PlayerStatus>(null); }
			set { Set(value); }
		}

		public bool ShowPlayerActionButtons 
		{
			get { return GetBool(false); }
			set { Set(value); }
		}

		public bool IsTentative
		{
			get { return GetBool(false); }
			set { Set(value); }
		}

		private void CreateView()
		{
			// Button styling on the whole row is enabled only while the action buttons are shown.
			_buttonBehaviourStyles = new XButtonBehaviourStyles(this);
			_buttonBehaviourStyles.NormalBackColor = SeatItemView.ActiveSeatBackColor;

			Borders     = new XThickness(1, 0, 1, 1);
			BorderColor = Color.LightGray;

			_txtPlayerName = new XTextView();
			_txtPlayerName.Padding = new XThickness(5, 8);
			// The name label and the go-to image both lead to _goToPlayer.
			_txtPlayerName.Click += (s, e) => _goToPlayer()  ;
				
			_btnSelectSeat = Theme2.NewSelectSeatButton();
			_btnSelectSeat.Click += (s, e) => _selectSeat();

			_imgGoToPlayer = new XImageView();
			_imgGoToPlayer.ImageDrawMethod = XIconDrawMethods.DrawIconCollapsed;
			_imgGoToPlayer.Click += (s, e) => _goToPlayer();

			SetCellView(0, 0, _txtPlayerName, XContentAlignment.Fill);
			SetCellView(0, 1, _btnSelectSeat, XContentAlignment.MiddleRight);
			SetCellView(0, 2, _imgGoToPlayer, XContentAlignment.Fill);

			SetColumnWidths(-2, -1, -1);
		}

		private void OnShowPlayerActionButtonsChanged()
		{
			_btnSelectSeat.Visible = ShowPlayerActionButtons;
			_imgGoToPlayer.Visible = ShowPlayerActionButtons;
			_buttonBehaviourStyles.Enabled = ShowPlayerActionButtons;
		}

		private void OnIsTentativeChanged()
		{
			_txtPlayerName.ForeColor   = IsTentative ? Color.Green : NativeViews.DefaultTextColor;
			_txtPlayerName.BoldFont = IsTentative;
		}

		private void OnPlayerStatusChanged()
		{
			// Unbinding from the old player first keeps the label from following two players.
			var player = _playerStatus?.GetPlayer();
			if(player != null)
				_txtPlayerName.UnbindFromSource(player);

			_playerStatus = PlayerStatus;
			player = _playerStatus?.GetPlayer();
			if(player != null)
				_txtPlayerName.BindTextTo(player, "DisplayName");
		}

		private void _selectSeat()
		{
			if(ShowPlayerActionButtons)
			{
				// The button stays disabled for 1000 ms after a click, which blocks repeated seat
				// requests.
				_btnSelectSeat.Enabled = false;
				PlayerSeatButtonClicked?.Invoke(_playerStatus);
				XObject.PostToUIThreadDelayed(()=> _btnSelectSeat.Enabled = true, 1000);
			}
		}

		private void _goToPlayer()
		{
			// Clicks are ignored while the action buttons are hidden, even though the name stays
			// clickable.
			if(ShowPlayerActionButtons)
				PlayerGoToButtonClicked?.Invoke(_playerStatus);
		}
	}
}
