/*
 * Shows an optional "Knocked Out by:" label beside a flat button whose text follows
 * KnockedOutByPlayer, falling back to "Select..." when it is null. Clicking the button only raises
 * SelectPlayerClicked and opens nothing itself. SelectKnockedOutByPlayer is a separate async call
 * that shows one reused SelectPlayerDialog and returns whether it was confirmed along with its
 * selection. That call does not assign KnockedOutByPlayer, so the caller must set it for the
 * button text to change.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Dialogs;
using BrameVan.BlindsAreUp.Features.Players.Views.Dialogs;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;

public class KnockedOutBySelectionView : XTableLayoutView
{
    public event Action? SelectPlayerClicked;
    private SelectPlayerDialog? _selectPlayerDialog;

    public KnockedOutBySelectionView(bool addHeader = true)
    {
        if (addHeader)
        {
            // "Knocked Out by:"
            XTextView txtKnockedOutBy = Theme2.Text("Knocked Out by:");
            txtKnockedOutBy.Margins = new XThickness(18, 0, 0, 0);
            txtKnockedOutBy.TextAlign = XContentAlignment.MiddleLeft;
            // Binding Enabled to this view lets one switch grey out the label and the button
            // together.
            txtKnockedOutBy.Bind("Enabled", this, "Enabled");
            SetCellView(0, 0, txtKnockedOutBy);
        }

        // [Select...]
        var btnSelectPlayer = Theme2.NewFlatButton("Select...", OnSelectPlayer);
        btnSelectPlayer.Margins = new XThickness(9, 0, 0, 0);
        // The button is never narrower than "Select...", so a short player name does not shrink it
        // below the placeholder width.
        btnSelectPlayer.MinimumContentWidth = XPlatform.MeasureText(btnSelectPlayer.Font, "Select...").Width;
        btnSelectPlayer.Bind("Enabled", this, "Enabled");
        SetCellView(0, 1, btnSelectPlayer);

        SetAllColumnWidths(-1);
        SetAllRowHeights(-1);

        // bind KnockedOutByPlayer
        BindAndRunNow(nameof(KnockedOutByPlayer), () =>
        {
            btnSelectPlayer.Text = (KnockedOutByPlayer != null) ? KnockedOutByPlayer.DisplayName : "Select...";
        });
    }

    public Player? KnockedOutByPlayer
    {
        get { return Get<Player?>(null); }
        set { Set(value); }
    }

    private void OnSelectPlayer()
    {
        SelectPlayerClicked?.Invoke();
    }

    public async Task<(bool saveClicked, Player? selectedPlayer)> SelectKnockedOutByPlayer(
        PlayerEntry selectedPlayerEntry, Player? currentKnockedOutByPlayer,
        List<Player> players, bool showSaveButton)
    {
        // A null entry returns (false, null) without showing the dialog.
        if (!XLog.AssertNotNull(selectedPlayerEntry, "SelectedPlayerEntry", "SelectKnockedOutByPlayer"))
            return (false, null);

        // The dialog is created on the first call and reused afterwards, so its settings carry
        // over between calls.
        _selectPlayerDialog ??= new SelectPlayerDialog();

        Player? selectedPlayer = selectedPlayerEntry.PlayerStatus?.GetPlayerOrNull();
        // This removes the knocked-out player from the caller's list in place, so a player cannot
        // be chosen as their own knocker.
        if (selectedPlayer != null && players.Contains(selectedPlayer))
            players.Remove(selectedPlayer);
        _selectPlayerDialog.OkButtonText = showSaveButton ? "Save" : "Select";

        bool ok = await _selectPlayerDialog.ShowAsync(
            $"Who knocked out {selectedPlayerEntry.DisplayName}?",
            players, currentKnockedOutByPlayer);

        // SelectedPlayer is returned even when the dialog was cancelled, so callers must check
        // saveClicked first.
        return (ok, _selectPlayerDialog.SelectedPlayer);
    }
}
