/*
 * Builds a one-cell row whose label follows the player's DisplayName, and orders rows by their
 * players.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Players.Views
{
    public partial class PlayerListItem : XTableLayoutView
    {

        void InitView()
        {
            var labelView = new XTextView();
            labelView.Padding = new XThickness(6, 12);
            labelView.TextAlign = XContentAlignment.MiddleLeft;
            labelView.WordWrap = false;
            labelView.BindToSource("Text", Player, "DisplayName");
            SetCellView(0, 0, labelView);
        }

        public override int CompareTo(XView view)
        {
            // A view that is not a PlayerListItem, or that has no player, returns 1, so this item
            // sorts after it; otherwise Player.CompareTo decides.
            var item = view as PlayerListItem;
            var player = item?.Player;
            if (player == null) {
                return 1;
            }
            return Player.CompareTo(player);
        }
    }
}
