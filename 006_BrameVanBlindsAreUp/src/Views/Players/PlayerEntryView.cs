/*
 * Shows either a gray, centered no-selection prompt or the selected player's details, which are
 * currently just the nickname, in a two-row table. A change to the bound Player property runs
 * OnPlayerChanged. That method swaps which row is visible and copies the nickname into
 * PlayerNickname. The two text views are bound to NoSelectionMessage and PlayerNickname, so they
 * display whatever those properties hold.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models.Players;
using BrameVan.BlindsAreUp.Models.Tables;

namespace BrameVan.BlindsAreUp.Views.Players
{
    public partial class PlayerEntryView : XTableLayoutView
    {
        // Constructors

        public PlayerEntryView()
        {
            // Both builders assign the fields used just below, so they must run before SetCellView
            // and the bindings.
            CreateNoSelectionMessage();
            CreatePlayerDetailsLayout();

            SetCellView(0, 0, _txtNoSelectionMessage);
            SetCellView(1, 0, _playerDetailsLayout);

            SetRowHeights(-1, -2);

            NoSelectionMessage = "Select a Player";
            _txtNoSelectionMessage.BindToSource("Text", this, "NoSelectionMessage");

            Bind("Player", OnPlayerChanged, true);
        }

        // Bound properties

        public string NoSelectionMessage
        {
            set { Set(value); }
        }

        public Player Player
        {
            get { return Get<Player>(null); }
        }

        // Create cell views

        void CreateNoSelectionMessage()
        {
            _txtNoSelectionMessage = Theme2.CenterText("");
            _txtNoSelectionMessage.ForeColor = System.Drawing.Color.Gray;
        }

        public string PlayerNickname
        {
            set { Set(value); }
        }

        void CreatePlayerDetailsLayout()
        {
            _playerDetailsLayout = new XTableLayoutView();

            var txtNickname = new XTextView();
            txtNickname.BoldFont = true;
            txtNickname.WidthFillParent = true;
            txtNickname.TextAlign = XContentAlignment.TopCenter;

            txtNickname.BindToSource("Text", this, "PlayerNickname");

            _playerDetailsLayout.SetCellView(0, 0, txtNickname);
        }

        void OnPlayerChanged()
        {
            // Layout is suspended while both visibility flags flip, so the rows are laid out once
            // at ResumeLayout.
            SuspendLayout();

            _player = Player;

            // A null Player shows only the prompt. Otherwise the nickname is filled in before the
            // details row is made visible.
            if (_player == null)
            {
                _txtNoSelectionMessage.Visible = true;
                _playerDetailsLayout.Visible = false;
            }
            else
            {
                _txtNoSelectionMessage.Visible = false;
                // The nickname is copied only here. A later rename of the same player is not
                // picked up until Player changes again.
                PlayerNickname = _player.Nickname;
                _playerDetailsLayout.Visible = true;
            }

            ResumeLayout();
        }
    }
}
