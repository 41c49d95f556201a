/*
 * A list row for one Player that stacks a flag-indicator strip above the player's name, with the
 * row's Text bound to the name view's text. Dispose drops the row's bindings and child views.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Players.Views;

public partial class PlayerListItem : XTableLayoutView, IDisposable
{
    public readonly Player Player;

    public PlayerListItem(Player player)
    {
        Player = player;

        var flagsView = new PlayerFlagsIndicatorView(Player.Flags);

        var nameView = new PlayerNameView(player, -1, "", null);
        nameView.Padding = new XThickness(6, 3, 0, 9);

        SetCellView(0, 0, flagsView);
        SetCellView(1, 0, nameView);
        BindTextTo(nameView, nameof(XTextView.Text));
    }

    public void Dispose()
    {
        UnbindAll();
        Clear();
    }
}
