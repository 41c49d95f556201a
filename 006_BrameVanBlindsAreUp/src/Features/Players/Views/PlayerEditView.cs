/*
 * Builds a form of labelled text boxes and a flag row for editing one Player, and rewires them
 * whenever the bindable Player property changes. The constructor creates the child views first and
 * then binds Player with an immediate run, so the form starts hidden and blank. On each change the
 * previous player is released before the new one is bound. Releasing clears its IsEditing flag,
 * removes its text bindings and detaches its event handler. The new player is then marked as
 * editing, and the heading follows the player's display name.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib.Drawing;
using XLib.Views;
using XLib;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Features.Players.Views;

public partial class PlayerEditView : XLinearLayoutView
{
    //==========================================================================
    #region Fields

    private Player _player;
    private PlayerFlagsView _playerFlagsView;
    private XTextEditView _editNickname;
    private XTextEditView _editFirstName;
    private XTextEditView _editLastName;
    private XTextEditView _editNotes;

    #endregion
    //==========================================================================
    #region Constructors

    public PlayerEditView()
    {
        AddPlayerEditViews();

        BindAndRunNow("Player", OnPlayerChanged);
    }

    #endregion
    //==========================================================================
    #region Bindable properties

    /// <summary>
    /// The Player being edited. If null, the edit controls are hidden.
    /// </summary>
    public Player Player { get => Get<Player>(null); set => Set(value); }

    /// <summary>
    /// These private bindable properties drive the form. NewEditView binds every edit box's Visible
    /// and Enabled to the last two, and AddPlayerEditViews passes the name of Title to the column
    /// heading.
    /// </summary>
    private string Title { get => GetString(""); set => Set(value); }
    private bool ShowEditViews { get => GetBool(false); set => Set(value); }
    private bool EnableEditing { get => GetBool(false); set => Set(value); }

    #endregion
    //==========================================================================
    #region Private methods

    private void AddPlayerEditViews()
    {
        Add(Theme2.NewColumnHeading(this, "Title"));

        var labelNickname = NewLabel("Nickname:");
        _editNickname = NewEditView(32);

        var labelFirstName = NewLabel("First Name:");
        _editFirstName = NewEditView(32);

        var labelLastName = NewLabel("Last Name:");
        _editLastName = NewEditView(32);

        var labelPlayerFlags = NewLabel("Player Flags:");
        _playerFlagsView = new PlayerFlagsView();
        _playerFlagsView.Margins = new XThickness(18, 0, 18, 0);

        var labelNotes = NewLabel("Notes:");
        _editNotes = NewEditView(250, true);
        _editNotes.SingleLine = false;
        _editNotes.WordWrap = true;
        // Gives the notes box room for at least five lines of the default font, even when it is
        // empty.
        _editNotes.MinimumContentHeight = XFont.DefaultFont.Height * 5;
        _editNotes.Margins = _editNotes.Margins.WithBottomSetTo(18);

        Add(labelNickname);
        Add(_editNickname);
        Add(labelFirstName);
        Add(_editFirstName);
        Add(labelLastName);
        Add(_editLastName);
        Add(labelPlayerFlags);
        Add(_playerFlagsView);
        Add(labelNotes);
        Add(_editNotes);
    }

    private XTextView NewLabel(string text)
    {
        var label = new XTextView(text);
        // The small bottom margin keeps each label close to the box below it, while the top margin
        // of 18 separates it from the previous field.
        label.Margins = new XThickness(18, 18, 18, 3);
        label.PaddingAll = 0;
        // Labels are drawn at 90% of the inherited font size.
        label.FontSize *= 0.9f;
        return label;
    }

    private XTextEditView NewEditView(int maxLength, bool multiline = false)
    {
        var view = new XTextEditView()
        {
            MaxTextLength = maxLength,
            BackColor = Color.White,
            Margins = new XThickness(18, 0, 18, 0),
            PaddingAll = 0,
            SingleLine = !multiline,
            WordWrap = true,
            WidthFillParent = true,
            GoneWhenNotVisible = false,
        };

        // Visibility and enabled state come from this view's ShowEditViews and EnableEditing, so
        // OnPlayerChanged only has to set those two flags instead of touching every box.
        view.Bind(nameof(Visible), this, nameof(ShowEditViews));
        view.Bind(nameof(Enabled), this, nameof(EnableEditing));

        return view;
    }

    private void OnPlayerChanged()
    {
        // The outgoing player is detached first. Otherwise its text bindings would keep writing
        // edits into it, and its PropertyChanged would keep updating this title.
        if (_player != null)
        {
            _player.IsEditing = false;
            _editNickname.UnbindFromSource(_player);
            _editFirstName.UnbindFromSource(_player);
            _editLastName.UnbindFromSource(_player);
            _editNotes.UnbindFromSource(_player);
            _player.PropertyChanged -= _player_PropertyChanged;
        }

        // Layout is held off until all boxes and flags reflect the new player, then resumed once
        // at the end.
        SuspendLayout();

        _player = Player;
        _playerFlagsView.Player = _player;

        if (_player != null)
        {
            _player.IsEditing = true;

            _editNickname.BindToSource(nameof(XTextView.Text), _player, "Nickname");
            _editFirstName.BindToSource(nameof(XTextView.Text), _player, "FirstName");
            _editLastName.BindToSource(nameof(XTextView.Text), _player, "LastName");
            _editNotes.BindToSource(nameof(XTextView.Text), _player, "Notes");

            ShowEditViews = true;

            _player.PropertyChanged += _player_PropertyChanged;
        }
        else
        {
            // With no player the boxes are cleared, so the previous player's text is not left
            // behind while the boxes are hidden.
            _editNickname.Text = "";
            _editFirstName.Text = "";
            _editLastName.Text = "";
            _editNotes.Text = "";

            ShowEditViews = false;
        }

        UpdateTitle(_player);
        UpdateEnableEditing();

        ResumeLayout();
    }

    private void _player_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change of ScreenDisplayName refreshes the heading, and UpdateTitle then reads
        // DisplayName.
        if (e.PropertyName ==
                "ScreenDisplayName")
        {
            UpdateTitle(_player);
        }
    }

    private void UpdateTitle(Player player)
    {
        // A null player gives a null Title.
        Title = player?.DisplayName;
    }

    public void UpdateEnableEditing()
    {
        EnableEditing = _player != null;
    }

    public void FocusNickname()
    {
        // The work is posted to the UI thread so callers on any thread can use it, and the caret
        // is placed at the start of the nickname.
        RunOnUIThread(() =>
        {
            _editNickname.Focus();
            _editNickname.CaretPosition = 0;
        });
    }

    #endregion
}
