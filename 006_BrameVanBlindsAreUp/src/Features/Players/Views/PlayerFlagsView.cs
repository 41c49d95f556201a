/*
 * Shows one clickable checkbox cell per player flag, ticked for each flag number in the bound
 * Player's Flags, and toggles that flag on click. Setting Player moves the CollectionChanged
 * subscription from the old player's Flags to the new one's and redraws the ticks. A toggle marks
 * the player as editing for the duration of the change unless it already was, as it is while
 * PlayerEditView holds the player.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;
using System.Collections.Specialized;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Features.Players.Views;

public class PlayerFlagsView : XTableLayoutView
{
    //==========================================================================
    #region Fields

    private Player _player;
    private XImageView[] _flagViews = new XImageView[PlayerFilterModel.NumPlayerFlags];

    #endregion
    //==========================================================================
    #region Constructors

    public PlayerFlagsView()
    {
        CreateFlagViews();

        Player = null;
        Bind("Player", OnPlayerChanged);
    }

    #endregion
    //==========================================================================
    #region Bindable properties

    /// <summary>
    /// The Player whose flags are shown and toggled.
    /// </summary>
    public Player Player { get => Get<Player>(null); set => Set(value); }

    #endregion
    //==========================================================================
    #region Private methods

    private void OnPlayerChanged()
    {
        if (_player != null)
        {
            // Unsubscribing from the old player first stops its flag changes from redrawing this
            // view after it has been replaced.
            _player.Flags.CollectionChanged -= Flags_CollectionChanged;
        }

        _player = Player;

        if (_player != null)
        {
            _player.Flags.CollectionChanged += Flags_CollectionChanged;
        }

        UpdateActiveFlags();
    }

    private void CreateFlagViews()
    {
        for (int i = 0; i < PlayerFilterModel.NumPlayerFlags; i++)
        {
            // Declared inside the loop body, so each click handler captures its own flag number,
            // from 1 to NumPlayerFlags.
            var flagNum = i + 1;
            var view = new XImageView();
            view.ForeColor = Color.Black;
            view.BackColor = PlayerFilterModel.FlagColors[i];
            view.BorderColor = Color.DarkGray;
            // Only the first cell gets a left border, which avoids doubled lines between
            // neighbours.
            view.Borders = new XThickness(i == 0 ? 1 : 0, 1, 1, 1);
            view.SizeImageToFontHeight = true;
            view.FontSize *= 1.5f;
            // The minimum width is about two and a half times the enlarged font's character
            // height, so a height of 20 gives 50.
            view.MinimumContentWidth = view.Font.CharHeight * 5 / 2;
            view["FlagNum"] = flagNum;

            view.Click += (s, e) =>
            {
                TogglePlayerFlag(flagNum);
            };

            SetCellView(0, i, view);
            SetColumnWidth(i, -1);
            _flagViews[i] = view;
        }
    }

    private void Flags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateActiveFlags();
    }

    private void UpdateActiveFlags()
    {
        XLog.AssertOnUIThread();

        // With no player, or with a null Flags collection, playerFlags is null and every cell is
        // left unticked.
        var playerFlags = _player?.Flags?.SafeCopy();

        for (int i = 0; i < PlayerFilterModel.NumPlayerFlags; i++)
        {
            var flagNum = i + 1;
            var isActive = playerFlags != null && playerFlags.Contains(flagNum);
            var view = _flagViews[i];
            view.ImageDrawMethod = isActive ? XIconDrawMethods.DrawCheckboxTick : null;
            view.RequiresLayout();
        }
    }

    public void TogglePlayerFlag(int flagNum)
    {
        if (_player != null)
        {
            // IsEditing is restored afterwards only if this method set it. A toggle made while the
            // edit view holds the player therefore leaves the player in editing state.
            var alreadyEditing = _player.IsEditing;
            if (!alreadyEditing)
            {
                _player.IsEditing = true;
            }

            // A present flag is removed and an absent one is added. For example, Flags {1, 3} with
            // flag 3 clicked becomes {1}.
            if (_player.Flags.Contains(flagNum))
            {
                _player.Flags.Remove(flagNum);
            }
            else
            {
                _player.Flags.Add(flagNum);
            }

            if (!alreadyEditing)
            {
                _player.IsEditing = false;
            }
        }
    }

    #endregion
}
