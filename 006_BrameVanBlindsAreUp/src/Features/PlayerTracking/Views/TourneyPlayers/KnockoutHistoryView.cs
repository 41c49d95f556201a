/*
 * Lists, under a divider, the players this entry knocked out and, for each knocked-out entry of
 * the same player, who knocked it out. The constructor builds the headings and tables once.
 * UpdateView clears and rebuilds both tables on every call, then hides the heading of any table
 * left empty. With forSelection set, each knocked-out-by row becomes a button that raises
 * SelectKnockedOutByClicked with that row's entry, so the owner can choose the knocker.
 */
using System;
using System.Collections.Generic;

using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;

public class KnockoutHistoryView : XLinearLayoutView
{
    /// <summary>
    /// Raised with the entry whose knocker is to be chosen; only fired in selection mode.
    /// </summary>
    public event Action<PlayerEntry>? SelectKnockedOutByClicked;

    private XView _headingKnockouts;
    private XTableLayoutView _tableKnockouts;

    private XView _headingKnockedOutBy;
    private XTableLayoutView _tableKnockedOutBy;

    public KnockoutHistoryView()
    {
        CreateView();
        // ClearView empties the tables but does not hide the headings; only UpdateView sets their
        // visibility.
        ClearView();
    }

    private void CreateView()
    {
        _headingKnockouts = Theme2.Heading("Knocked Out");
        _tableKnockouts = new XTableLayoutView();

        _headingKnockedOutBy = Theme2.Heading("Knocked Out By");
        _tableKnockedOutBy = new XTableLayoutView();

        this.Add(Theme2.Divider(12));

        this.Add(_headingKnockouts);
        this.Add(_tableKnockouts);

        this.Add(_headingKnockedOutBy);
        this.Add(_tableKnockedOutBy);
    }

    public void ClearView()
    {
        _tableKnockouts.Clear();
        _tableKnockedOutBy.Clear();
    }

    // returns true if at least one history is shown
    public bool UpdateView(PlayerEntry thisPlayerEntry,
        IReadOnlyCollection<PlayerEntry> allGameEntries,
        bool forSelection = false)
    {
        // Clearing first means a failed argument check leaves empty tables rather than rows from
        // the previous entry.
        ClearView();

        if (!XLog.AssertArgumentNotNull(thisPlayerEntry, "thisPlayerEntry", "UpdateView") ||
            !XLog.AssertArgumentNotNull(allGameEntries, "allGameEntries", "UpdateView"))
        {
            return false; // nothing shown
        }

        // table: knockouts
        foreach (var playerEntryKnockedOuted in thisPlayerEntry.GetPlayersKnockedOutByThisPlayer(allGameEntries))
        {
            string name = playerEntryKnockedOuted.DisplayName;
            _tableKnockouts.Add(Theme2.TextLine(name));
        }

        // table: knockedOutBy
        var playerStatusEntries = thisPlayerEntry.PlayerStatus.Entries.OwnSafeCopy();
        playerStatusEntries.Sort(PlayerEntry.SortTourneyOrder);
        foreach (var entry in playerStatusEntries)
        {
            // Entries that were never knocked out get no row.
            if (entry.IsKnockedOut)
            {
                string knockedOutByPlayerName = entry.KnockedOutByPlayer != null ? entry.KnockedOutByPlayer.DisplayName : "Select...";
                string entryNumStr = entry.GetEntryNumStringIfNeeded();
                // selected: boldFont
                XTextView txtPlayerEntry = Theme2.TextLine();
                // Among its sibling entries, the entry being viewed is shown in bold.
                txtPlayerEntry.BoldFont = (entry == thisPlayerEntry);

                XView buttonEntrySelect = null;
                if (forSelection)
                {
                    // In selection mode the label holds only the entry number. When there is none,
                    // the label is hidden and the button stands alone.
                    if (!string.IsNullOrEmpty(entryNumStr))
                        txtPlayerEntry.Text = entryNumStr;
                    else
                        txtPlayerEntry.Visible = false;
                    // The lambda captures this iteration's entry, so each button reports its own
                    // entry when clicked.
                    buttonEntrySelect = Theme2.NewFlatButton(knockedOutByPlayerName, () => SelectKnockedOutByClicked?.Invoke(entry));
                    buttonEntrySelect.Margins = new XThickness(9, 2, 0, 2);
                    buttonEntrySelect.MinimumContentWidth = XPlatform.MeasureText(buttonEntrySelect.Font, "Select...").Width;
                }
                else
                {
                    // In display mode the number is prefixed to the name, e.g. "2" and "Player A"
                    // give "2 Player A". With no knocker set this gives "2 Select...".
                    if (!string.IsNullOrEmpty(entryNumStr))
                        knockedOutByPlayerName = entryNumStr + " " + knockedOutByPlayerName;
                    txtPlayerEntry.Text = knockedOutByPlayerName;
                }

                // RowCount is used as the next row index, so each knocked-out entry is appended
                // below the last.
                int r = _tableKnockedOutBy.RowCount;
                _tableKnockedOutBy.SetCellView(r, 0, txtPlayerEntry);
                // In display mode buttonEntrySelect is null, which leaves column 1 empty.
                _tableKnockedOutBy.SetCellView(r, 1, buttonEntrySelect);
            }
        }

        // headings
        bool hasKnockouts = _tableKnockouts.RowCount > 0;
        bool hasKnockedOutBy = _tableKnockedOutBy.RowCount > 0;
        _headingKnockouts.Visible = hasKnockouts;
        _headingKnockedOutBy.Visible = hasKnockedOutBy;

        return (hasKnockouts || hasKnockedOutBy); // true -> at least history for one is shown
    }
}
