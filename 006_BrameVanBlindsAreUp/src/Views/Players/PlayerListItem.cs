/*
 * Represents one row of the player list: an optional checkbox column and a nickname column. Three
 * bound flags drive it. IsChecked mirrors the checkbox, ShowSelectionCheckbox shows or hides the
 * checkbox column, and ItemIsActionable switches the nickname to bold. The nickname is bound
 * straight to Player.Nickname. The item also follows Player.PlayerEntry, moving its
 * PropertyChanged subscription to the current entry and resetting ItemIsActionable to false on
 * every change.
 */
using System;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models.Players;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Players
{
    public partial class PlayerListItem : XTableLayoutView
    {
        public PlayerListItem(Player player, bool enableSelectionCheckbox)
        {
            // Both fields must be set before the cell builders run. CreatePlayerInfoLayout binds
            // to Player, and CreateCheckboxLayout reads _enableSelectionCheckbox.
            Player = player;
            _enableSelectionCheckbox = enableSelectionCheckbox;

            ShowSelectionCheckbox = enableSelectionCheckbox;
            IsChecked = false;
            ItemIsActionable = false;

            SetCellView(0, 0, CreateCheckboxLayout());
            SetCellView(0, 1, CreatePlayerInfoLayout());

            SetColumnWidths(-1, -2);
            DefaultCellAlignment = XContentAlignment.Fill;
        }

        public bool ItemIsActionable // bound to external
        {
            get { return GetBool(false); }
            set { Set(value); }
        }

        public bool ShowSelectionCheckbox // bound to internal
        {
            set { Set(value); }
        }

        public bool IsChecked // bound to internal
        {
            get { return GetBool(false); }
            set { Set(value); }
        }

        XView CreateCheckboxLayout()
        {
            var checkbox = new XCheckboxView();
            checkbox.PaddingAll = 12;
            checkbox.MarginsAll = 0;

            checkbox.BindToSource("Checked", this, "IsChecked");

            var layout = new XTableLayoutView();
            layout.SetCellView(0, 0, checkbox);

            layout.DefaultCellAlignment = XContentAlignment.MiddleCenter;
            // GoneWhenNotVisible is set only for items built without checkbox support. Only in
            // those items does a hidden checkbox column drop out of the layout instead of staying
            // merely invisible.
            layout.GoneWhenNotVisible = !_enableSelectionCheckbox;
            layout.BindToSource("Visible", this, "ShowSelectionCheckbox");

            return layout;
        }

        XView CreatePlayerInfoLayout()
        {
            var txtNickname = new XTextView();
            txtNickname.BindToSource("Text", Player, "Nickname");

            Bind("ItemIsActionable", () =>
            {
                txtNickname.BoldFont = ItemIsActionable;
            }, true);

            var layout = new XTableLayoutView();
            layout.SetCellView(0, 0, txtNickname, XContentAlignment.MiddleLeft);

            // Runs OnPlayerPlayerEntryChanged whenever the player's PlayerEntry changes, so the
            // subscription follows the current entry.
            Player.Bind("PlayerEntry", OnPlayerPlayerEntryChanged, true);

            return layout;
        }

        // XObject implementation

        public override int CompareTo(XView view)
        {
            // A view that is not a PlayerListItem, or one whose Player is null, makes this item
            // compare as greater (returns 1). All other cases defer to Player.CompareTo, so this
            // item's own Player must not be null.
            var item = view as PlayerListItem;
            var itemPlayer = item?.Player;
            if (itemPlayer == null) return 1;

            return Player.CompareTo(itemPlayer);
        }

        void OnPlayerPlayerEntryChanged()
        {
            // The handler is detached from the previous entry before the field is replaced, so an
            // old entry no longer reaches this item.
            if (_playerEntry != null)
            {
                _playerEntry.PropertyChanged -= _playerEntry_PropertyChanged;
            }

            _playerEntry = Player.PlayerEntry;

            if (_playerEntry != null)
            {
                _playerEntry.PropertyChanged += _playerEntry_PropertyChanged;
            }

            // Any entry change clears the bold highlight until a caller sets ItemIsActionable
            // again.
            ItemIsActionable = false;
        }

        void _playerEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
    }
}
