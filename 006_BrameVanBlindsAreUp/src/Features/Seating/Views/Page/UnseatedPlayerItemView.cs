/*
 * Shows one unseated player's display name in a single bordered row cell. The text stays bound to
 * whichever player the current PlayerStatus refers to. Assigning PlayerStatus fires the bound
 * handler, which unbinds the text from the previous player and then binds it to the new one.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using System.Drawing;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Page
{
    public class UnseatedPlayerItemView : XTableLayoutView
    {
        public UnseatedPlayerItemView()
        {
            CreateItemView();

            // Bind to when player status is changed
            Bind(nameof(PlayerStatus), OnPlayerStatusChanged);
        }

        public PlayerStatus PlayerStatus { get => Get((PlayerStatus)null); set => Set(value); }

        private void CreateItemView()
        {
            BackColor = SeatItemView.NormalSeatBackColor;
            Borders = new XThickness(1, 0, 1, 1);
            BorderColor = Color.LightGray;

            // Player name
            _txtPlayerName = new XTextView();
            _txtPlayerName.Padding = new XThickness(5, 5);
            SetCellView(0, 0, _txtPlayerName, XLib.XContentAlignment.MiddleLeft);
        }

        /// <summary>
        /// Holds the previously assigned status, because the PlayerStatus property already returns
        /// the new value when the change handler runs.
        /// </summary>
        private PlayerStatus _playerStatus;
        private XTextView _txtPlayerName;

        private void OnPlayerStatusChanged()
        {
            // The old player is unbound first, so its later name changes stop rewriting this row
            // after it is reused for someone else; a null status or player skips that step.
            var pStatus = _playerStatus;
            var player = pStatus?.GetPlayer();
            if (player != null) _txtPlayerName.UnbindFromSource(player, null);
            _playerStatus = PlayerStatus;
            player = _playerStatus?.GetPlayer();
            if (player != null) _txtPlayerName.BindTextTo(player, nameof(Player.DisplayName));
        }
    }
}
