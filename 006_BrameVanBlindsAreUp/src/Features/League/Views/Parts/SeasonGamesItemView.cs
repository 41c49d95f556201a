/*
 * Builds one row of a season's game list. The row shows the start date, the game title in quotes
 * when all details are on, a grey summary, an optional edit button, and an arrow. _allDetails
 * chooses between a full summary over two lines listing up to three finishers and a compact
 * one-line summary naming only the winner. The summary is rebuilt when the game's player entries
 * change or are reordered, and SeasonGamesListView can also call UpdateGameSummary from outside.
 */
using System;
using System.Drawing;
using System.Text;

using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Views;
using XLib;
using XLib.Drawing;
using XLib.Protocol;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class SeasonGamesItemView : XTableLayoutView
    {
        private readonly bool _allDetails;
        private readonly GameHistoryData _game;
        private readonly Action _editAction;
        /// <summary>
        /// Kept as a field because UpdateGameSummary writes to it from event handlers and outside
        /// calls after construction.
        /// </summary>
        private XTextView _txtGameSummary;

        public SeasonGamesItemView(bool allDetails, GameHistoryData game, Action editAction)
        {
            _allDetails = allDetails;
            _game = game;
            _editAction = editAction;
            Padding = new XThickness(0, 6);
            Margins = new XThickness(Theme.LeftIndent, 0);
            CreateView();
        }


        private void CreateView()
        {
            XTextView txtGameStarted;
            XTextView txtGameTitle = null;
            _txtGameSummary = null;

            // txtGameStarted
            txtGameStarted = Theme2.ItemHeading(_game, PropertyName.Of(() => _game.GameStarted), GameHistoryData.ConvertStartDateToString);
            txtGameStarted.Margins = txtGameStarted.Margins.WithTopSetTo(0);

            // txtGameTitle
            if (_allDetails)
            {
                txtGameTitle = Theme2.ItemSmallText(_game, PropertyName.Of(() => _game.GameTitle), XConverters.ToQuotedString);
            }

            // txtGameSummary
            _txtGameSummary = Theme2.ItemSmallText("");
            _txtGameSummary.ForeColor = Color.Gray;

            // Both a change to the entry collection and a reorder rebuild the summary, because its
            // text depends on the count and on which entries come first.
            _game.PlayerEntries.CollectionChanged += (s, e) => UpdateGameSummary();
            _game.PlayerEntriesOrderChanged += UpdateGameSummary;

            // Fills the summary once now, since no event has fired yet.
            UpdateGameSummary();

            // columns
            var columns = new XTableLayoutView();
            columns.SetCellView(0, 0, txtGameStarted);

            if (txtGameTitle != null)
            {
                columns.SetCellView(1, 0, txtGameTitle);
            }

            // The summary always sits in row 2; in compact mode, row 1 is left empty.
            columns.SetCellView(2, 0, _txtGameSummary);

            // game columns to middle
            int column = 0;
            // The column index moves forward only for parts that exist, so the arrow lands in
            // column 1 without an edit button and in column 2 with one.
            SetCellView(0, column, columns);
            SetColumnWidth(column, -2);


            // edit button
            if (_editAction != null)
            {
                var editButton = new XCustomButton("", _editAction);
                editButton.GradientButton = false;
                // The edit icon is loaded from a resource in this class's assembly.
                editButton.Image = XBitmap.FromResource(this.GetType().Assembly, "ic_edit_black_36dp.png");
                editButton.MarginsAll = 6;
                editButton.PaddingAll = 6;
                editButton.BorderCornerRadius = 6;
               
                SetCellView(0, ++column, editButton, XContentAlignment.Center);
				SetColumnWidth(column, -1);
            }

            // arrow
            var arrow = new XImageView();
            arrow.ImageDrawMethod = XIconDrawMethods.DrawIconCollapsed;
            arrow.Margins = new XThickness(6, 0, 6, 0);

            SetCellView(0, ++column, arrow, XContentAlignment.Center);
            SetColumnWidth(column, -1);
        }


        public void UpdateGameSummary()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                // Summary text
                sb.Append(_game.PlayerEntries.Count);
                sb.Append(_game.PlayerEntries.Count == 1 ? " Entry" : " Entries");
                if (_allDetails) {
                    sb.AppendLine();
                } else {
                    sb.Append(". ");
                }

                // Winner text
                if (_game.HasWinner)
                {
                    // Entries are taken in their list order: the first is labelled 1) or named as
                    // the winner.
                    var orderedEntries = _game.PlayerEntries.SafeCopy();
                    var nameFormat = _game.ParentSeason.ParentLeague.PlayerDatabase.ListPlayerNameFormat;

                    const int topCount = 3;
                    // For example, 5 entries with all details give "5 Entries", a line break, and
                    // "1) A; 2) B; 3) C". In compact mode they give "5 Entries. Won by A". A game
                    // with 2 entries lists only two names.
                    for (int ii = 0, imax = Math.Min(topCount, orderedEntries.Count); ii < imax; ii++)
                    {
                        var entry = orderedEntries[ii];
                        var player = entry.PlayerStatus.GetPlayerOrNull();

                        if (_allDetails)
                        {
                            if (ii > 0) {
                                sb.Append("; ");
                            }
                            sb.Append(ii + 1);
                            sb.Append(") ");
                        }
                        else {
                            sb.Append("Won by ");
                        }

                        // Only the first screen name is shown, in the player database's list name
                        // format; an entry without a player record falls back to its DisplayName.
                        if (player != null) {
                            player.GetScreenNames(nameFormat, out var firstName, out var lastName);
                            sb.Append(firstName);
                        }
                        else {
                            sb.Append(entry.PlayerStatus.DisplayName);
                        }

                        if (!_allDetails) {
                            break;
                        }
                    }
                }
                else
                {
                    // no winner
                    sb.Append("No players!");
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged; whatever text was built before it is still shown.
                XLog.Error(ex);
            }

            _txtGameSummary.Text = sb.ToString();
        }
    }
}
