/*
 * Builds a vertical form of labelled edit fields for a Player's nickname, first name, last name
 * and notes, and rebinds those fields whenever the Player property changes. The edit fields take
 * their visibility and enabled state from the private ShowEditViews and EnableEditing properties
 * through bindings, and OnPlayerChanged sets both of them. The fields are created before Player is
 * bound, because OnPlayerChanged reads them. UpdateEnableEditing is public so it can be called
 * again outside a player change.
 */
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.Players.Models;

namespace BrameVan.BlindsAreUp.Features.Players.Views
{
    public partial class PlayerEditView : XLinearLayoutView
    {
        public PlayerEditView()
        {
            AddPlayerEditViews();
            Bind("Player", OnPlayerChanged, true);
        }

        /// <summary>
        /// The value lives in the view's property store, and the constructor's Bind makes every
        /// assignment run OnPlayerChanged.
        /// </summary>
        public Player Player { get => Get<Player>(null, "Player"); set => Set(value, "Player"); }
        /// <summary>
        /// These setters are write-only: each edit view reads them through its Visible and Enabled
        /// bindings set up in NewEditView.
        /// </summary>
        bool ShowEditViews { set => Set(value, "ShowEditViews"); }
        bool EnableEditing { set => Set(value, "EnableEditing"); }

        void AddPlayerEditViews()
        {
            var labelNickname = NewLabel("Nickname:");
            _editNickname = NewEditView(32);
            var labelFirstName = NewLabel("First Name:");
            _editFirstName = NewEditView(32);
            var labelLastName = NewLabel("Last Name:");
            _editLastName = NewEditView(32);
            var labelNotes = NewLabel("Notes:");
            _editNotes = NewEditView(250, true);
            _editNotes.SingleLine = false;
            _editNotes.WordWrap = true;
            // The notes field is at least five default-font lines tall, and its larger bottom
            // margin leaves space below the form.
            _editNotes.MinimumContentHeight = XFont.DefaultFont.Height * 5;
            _editNotes.Margins = _editNotes.Margins.WithBottomSetTo(18);
            
            Add(labelNickname);
            Add(_editNickname);
            Add(labelFirstName);
            Add(_editFirstName);
            Add(labelLastName);
            Add(_editLastName);
            Add(labelNotes);
            Add(_editNotes);
        }

        XTextView NewLabel(string text)
        {
            var label = new XTextView(text);
            // The 18-unit side margins match those of the edit views so labels line up with their
            // fields, and the 3-unit bottom margin keeps each label close to its field.
            label.Margins  = new XThickness(18, 18, 18, 3);
            label.PaddingAll = 0;
            label.FontSize = label.FontSize * 0.9f;
            return label;
        }

        XTextEditView NewEditView(int maxTextLength, bool multiline=false)
        {
            var edit = new XTextEditView();
            edit.MaxTextLength = maxTextLength;
            edit.BackColor = Color.White;
            edit.Margins = new XThickness(18, 0, 18, 0);
            edit.PaddingAll = 0;
            edit.SingleLine = !multiline;
            edit.WordWrap = multiline;
            edit.WidthFillParent = true;
            edit.GoneWhenNotVisible = false;
            edit.Bind("Visible", this, "ShowEditViews");
            edit.Bind("Enabled", this, "EnableEditing");
            return edit;
        }

        void OnPlayerChanged()
        {
            // The previous player is detached first, so its IsEditing flag is cleared and later
            // typing no longer writes into it.
            if (_player != null) {
                _player.IsEditing = false;
                _editNickname.UnbindFromSource(_player);
                _editFirstName.UnbindFromSource(_player);
                _editLastName.UnbindFromSource(_player);
                _editNotes.UnbindFromSource(_player);
            }
            // _player keeps the currently bound player so that the next change can unbind it,
            // because Player already returns the new value.
            _player = Player;
            // Layout is suspended so that the text and visibility changes are laid out once, at
            // ResumeLayout.
            SuspendLayout();
            if (_player != null) {
                _player.IsEditing = true;
                _editNickname.BindToSource("Text", _player, "Nickname");
                _editFirstName.BindToSource("Text", _player, "FirstName");
                _editLastName.BindToSource("Text", _player, "LastName");
                _editNotes.BindToSource("Text", _player, "Notes");
                ShowEditViews = true;
            }
            else {
                _editNickname.Text = "";
                _editFirstName.Text = "";
                _editLastName.Text = "";
                _editNotes.Text = "";
                ShowEditViews = false;
            }
            UpdateEnableEditing();
            ResumeLayout();
        }

        public void UpdateEnableEditing()
        {
            // For example, when a player is selected but the edit feature is off, the fields are
            // shown but disabled.
            EnableEditing = (_player != null && AppConfig.UserHasFeatureEditPlayerDatabase);
        }

        public void FocusNickname()
        {
            // Running on the UI thread lets callers on other threads use this method, and setting
            // the caret to 0 puts the cursor at the start of the nickname.
            RunOnUIThread(() => {
                _editNickname.Focus();
                _editNickname.CaretPosition = 0;
            });
        }
    }
}
