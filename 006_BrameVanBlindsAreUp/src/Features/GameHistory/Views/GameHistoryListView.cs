/*
 * Shows a list of game history files, newest first, with each row built in one of two ways: a
 * compact date-and-icon row, or a fuller card whose title and top finishers are filled in after
 * the game data loads in the background. The constructor picks the row builder once. It hands the
 * model's file collection to an adapter that keeps the list sorted and forwards the adapter's
 * selection change as this view's own event. The empty-list text reads "Loading..." until the
 * model raises UpdateFinished, and from then on it says there are no game files.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.GameHistory.Views;

public class GameHistoryListView : XListView
{
    XListViewAdapter<GameHistoryFile> _listViewAdapter;
    readonly GameHistoryModel GameHistory;
    readonly bool ShowFullGameInfo;
    readonly SeasonData? Season;

    public event Action? SelectedItemChanged;

    public GameHistoryListView(GameHistoryModel gameHistory, bool showFullGameInfo = false, SeasonData? season = null)
    {
        this.GameHistory = gameHistory;
        this.ShowFullGameInfo = showFullGameInfo;
        this.Season = season;

        this.BackColor = Theme.ControlsBackColorDark;

        this.Borders = new XThickness(0, 0, 1, 0);
        this.BorderColor = Theme.LightBorderColor;

        if (ShowFullGameInfo)
            _listViewAdapter = new(this.GameHistory.GameHistoryFiles, this, CreateFullGameInfoItem);
        else
            _listViewAdapter = new(this.GameHistory.GameHistoryFiles, this, CreateDateTimeOnlyItem);

        // Negating the start-time comparison sorts in descending order, so a later tournament
        // comes before an earlier one.
        _listViewAdapter.ItemComparison = static (a, b) => -a.TournamentStartDateTime.CompareTo(b.TournamentStartDateTime);
        _listViewAdapter.KeepListViewSorted = true;

        _listViewAdapter.EmptyListMessage = "Loading...";
        this.GameHistory.UpdateFinished += () => _listViewAdapter.EmptyListMessage = "No Game Files";
        _listViewAdapter.SelectedItemChanged += () => this.SelectedItemChanged?.Invoke();
    }

    /// <summary>
    /// Reads and writes the adapter's selection directly; this view keeps no selection of its own.
    /// </summary>
    public GameHistoryFile? SelectedGameHistoryFile
    {
        get => _listViewAdapter.SelectedItem;
        set => _listViewAdapter.SelectedItem = value;
    }

    XView CreateDateTimeOnlyItem(GameHistoryFile gameHistoryFile)
    {
        var icon = new XImageView();
        icon.Padding = new XThickness(5, 5, 5, 0);
        icon.ScaleImage = .8f;
        // Caps the icon at one and a half times the font height, truncated to whole pixels; for
        // example, a 15-pixel font gives 22.
        icon.MaximumViewHeight = (int)(Font.Height * 1.5f);


        // Bind on the "TrackingMode" to get the updated data from the GameHistoryFile:
        BindAndRunNow(gameHistoryFile, nameof(GameHistoryFile.TrackingMode), () => UpdateIconImage(gameHistoryFile, icon));

        var dateTime = gameHistoryFile.TournamentStartDateTime;

        var txtDayOfWeek = new XTextView(dateTime.ToShortDayOfWeek()); 
        txtDayOfWeek.FontSize *= .9f;
        txtDayOfWeek.Margins = new XThickness(5,0,0,0);

        var txtDate = new XTextView(dateTime.ToShortDateString());
        txtDate.TextAlign = XContentAlignment.MiddleCenter;

        var tableView = new XTableLayoutView();
        // The icon and the weekday share the top row, aligned toward the border between them, and
        // the date sits alone in the row below.
        tableView.SetCellView(0, 0, icon, XContentAlignment.BottomRight);
        tableView.SetCellView(0, 1, txtDayOfWeek, XContentAlignment.BottomLeft);
        tableView.SetAllColumnWidths(1);

        var mainArea = new XTableLayoutView();
        mainArea.SetCellView(0, 0, tableView);
        mainArea.SetCellView(1, 0, txtDate);

        return mainArea;
    }

    private void UpdateIconImage(GameHistoryFile gameFile, XImageView icon)
    {
        // Only NumbersOnly gets the numbers image; every other tracking mode falls through to the
        // players-in-tourney image, which is loaded from the resources again on each call.
        if (gameFile.TrackingMode == PlayerTrackingMode.NumbersOnly)
            icon.Image = XBitmap.FromResource(this.GetType().Assembly, "Images.PlayerNumbers.png")!;
        else 
            icon.Image = XBitmap.FromResource(this.GetType().Assembly, "Images.PlayersInTourney.png")!;
    }

    XView CreateFullGameInfoItem(GameHistoryFile gameFile)
    {
        var txtDateTime = new XTextView(gameFile.TournamentStartDateTime.ToLongDateStringWithDayOfWeek(), true);
        txtDateTime.TextAlign = XContentAlignment.MiddleCenter;

        // If this GameFile is known to be in the active season then note that its results were added
        if (Season != null && Season.ContainsGame(gameFile.TournamentStartDateTime))
        {
            // The season note goes on a second line under the date, and its dark blue colour is
            // later read back as the starting heading colour in the background task.
            txtDateTime.Text += "\nGame results added to Season";
            txtDateTime.ForeColor = Color.DarkBlue;
        }
            

        var txtTitle = new XTextView();
        txtTitle.Padding = txtTitle.Padding.WithBottomSetTo(0);
        txtTitle.TextAlign = XContentAlignment.MiddleCenter;
        txtTitle.FontSize *= .9f;

        var txtWinners = new XTextView();
        txtWinners.TextAlign = XContentAlignment.MiddleCenter;
        txtWinners.FontSize *= .9f;

        var mainArea = new XTableLayoutView();
        mainArea.PaddingAll = 3;
        mainArea.SetCellView(0, 0, txtDateTime);
        mainArea.SetCellView(1, 0, txtTitle);
        mainArea.SetCellView(2, 0, txtWinners);

        // Load the file and update data in the controls
        Task.Run(async () =>
        {
            // This runs off the UI thread and after the card has already been returned, so the
            // title and winners stay blank until the data arrives.
            var gameData = await gameFile.GetGameDataAsync();

            // Starting from the current colours means a season game keeps its dark blue date
            // unless the game has no players or no winner, in which case the date turns gray.
            var winnersHeadingTextColor = txtDateTime.ForeColor;
            var title = "\"" + gameData.GameTitle + "\"";
            var winnersTextColor = txtWinners.ForeColor;

            var copyOfPlayerEntries = gameData.PlayerEntries.OwnSafeCopy();
            // The first entry of the sorted copy decides which of the three cases below applies.
            copyOfPlayerEntries.Sort(PlayerEntry.SortTourneyOrder);

            string winners;
            if (copyOfPlayerEntries.Count == 0)
            {
                winnersHeadingTextColor = Color.Gray;
                winners = "No Players!";
                winnersTextColor = Color.DarkRed;
            }
            else if (copyOfPlayerEntries[0].FinishPosition == 0)
            {
                winnersHeadingTextColor = Color.Gray;
                winners = "No Winner!";
                winnersTextColor = Color.DarkRed;
            }
            else
            {
                winners = "";
                // Lists at most the top three and stops early on fewer; for example, two entries
                // named A and B give "1) A, 2) B".
                for (var i = 0; i < 3; i++)
                {
                    if (i == copyOfPlayerEntries.Count) break;

                    if (i > 0) winners += ", ";
                    winners += $"{i + 1}) {copyOfPlayerEntries[i].DisplayName}";
                }
            }

            // The controls are written only here, on the UI thread, after all the values have been
            // worked out in the background.
            await RunOnUIThreadAsync(() =>
            {
                txtDateTime.ForeColor = winnersHeadingTextColor;
                txtTitle.Text = title;
                txtWinners.Text = winners;
                txtWinners.ForeColor = winnersTextColor;
            });


        });

        return mainArea;
    }
}
