/*
 * Lists saved game-history files on the left and shows the selected game's summary, error text and
 * help text on the right, with delete, add-to-league and export actions. One GameHistoryData
 * instance is reused for every selection. ShowSelectedItem loads the selected file into it, and
 * the summary view built over that same instance is refreshed from it. ShowSelectedItem runs on
 * the UI thread when the selection changes, after the file collection changes (through a 50 ms
 * delayed task), during first appearance and on later appearances. EnableButtons is bound to all
 * three action buttons; it is true only while a file is selected and is cleared while adding to
 * the league or deleting.
 */
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.GameHistory.Views;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;
using BrameVan.BlindsAreUp.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using XLib;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class GameHistoryPage : XPageBaseView
{
    /// <summary>
    /// This instance is shared by ShowSelectedItem, the summary view and DoDeleteGameAsync, which
    /// checks its GameStarted against the selection.
    /// </summary>
    private readonly GameHistoryData _gameData = new GameHistoryData();
    
    private GameHistoryModel _gameHistory;
    private XTableLayoutView _pageLayout;
    private GameHistoryListView _gameHistoryListView;
    private XTableLayoutView _detailsView;
    private XTextView _txtMessage;
    private TourneyStatusSummaryView _tourneyStatusSummaryView;
    private XDelayedTask _delayedOnGameHistoryFilesCollectionChanged;

    public GameHistoryPage(XPageViewType pageType, XPagesViewModel controlsViewModel) : base(pageType, controlsViewModel)
    {
        Title = "Game History";
        
        _gameHistory = controlsViewModel.BlindsModel.GameHistory;
        
        // There is one row with two columns split 30 to 70. The list goes in column 0 now, and
        // column 1 is filled later by CreateDetailsView.
        _pageLayout = new XTableLayoutView("PageLayout");
        _pageLayout.FillParent = true;
        _pageLayout.SetCellView(0, 0, null);
        _pageLayout.SetCellView(0, 1, null);
        _pageLayout.SetColumnWidths(new float[] {30, 70});

        _gameHistoryListView = new GameHistoryListView(_gameHistory);
        _pageLayout.SetCellView(0, 0, _gameHistoryListView);
        
        // A change to the file collection starts a 50 ms delayed refresh instead of refreshing at
        // once. ShowSelectedItem cancels that task, so a refresh that already ran replaces any
        // pending one.
        _delayedOnGameHistoryFilesCollectionChanged = new XDelayedTask(async () => { await ShowSelectedItem(); }, 50, true);
        _gameHistory.GameHistoryFiles.CollectionChanged += (_, _) => { _delayedOnGameHistoryFilesCollectionChanged.Start(); };
        
        _gameHistoryListView.SelectedItemChanged += async () => { await ShowSelectedItem(); };
        
        // These start empty so the bound file-error view shows nothing at first.
        FileErrorMessage = "";
        FileErrorException = null;
        
        ContentView = _pageLayout;
    }
    
    /// <summary>
    /// The value is stored through the base class Get/Set, and the file-error view in
    /// CreateDetailsView is bound to it by name.
    /// </summary>
    private string FileErrorMessage
    {
        get => GetString("");
        set => Set(value);
    }

    private Exception? FileErrorException
    {
        get => Get<Exception?>(null);
        set => Set(value);
    }

    /// <summary>
    /// Bound by name to the Enabled state of all three buttons in InitButtonBarButtons.
    /// </summary>
    private bool EnableButtons
    {
        get => GetBool();
        set => Set(value);
    }

    protected override void InitButtonBarButtons()
    {
        ButtonBar.AddEmptyNarrowSpace();
        ButtonBar.AddSmallDeleteButton("Delete\nGame", DoDeleteGameAsync).BindEnabledTo(this, nameof(EnableButtons));
        ButtonBar.AddEmptySpace();
        ButtonBar.AddSmallButton("Add Results\nto League", DoAddResultsToLeague).BindEnabledTo(this, nameof(EnableButtons));
        ButtonBar.AddEmptyNarrowSpace();
        ButtonBar.AddButton("Export...", DoExportGameStatusFile, 1).BindEnabledTo(this, nameof(EnableButtons));
    }

    /// <summary>
    /// This runs off the UI thread. The details view must exist before ShowSelectedItem, which uses
    /// _txtMessage and the summary view, so both steps block on the UI thread in that order. The
    /// selection is shown again after the file list has been refreshed.
    /// </summary>
    protected override async void OnFirstAppearanceBackgroundThread()
    {
        XObject.RunOnUIThreadAndWait(CreateDetailsView);
        XObject.RunOnUIThreadAsync(ShowSelectedItem).Wait();
        
        await _gameHistory.UpdateGameHistoryFilesAsync();
        XObject.PostToUIThread(async () => { await ShowSelectedItem(); } );
    }
    
    public override async void OnAppearing()
    {
        base.OnAppearing();

        // Only later appearances refresh here, because the first appearance is handled in
        // OnFirstAppearanceBackgroundThread.
        if (IsFirstAppearanceFinished)
        {
            _gameHistory.BeginUpdateGameHistoryFiles();
            await ShowSelectedItem();
        }
    }
    
    private void CreateDetailsView()
    {
        // The first row shows errors from the history model. The second row shows this page's own
        // file-read errors, bound through FileErrorMessage and FileErrorException.
        var txtErrorMessage = new XErrorTextView(_gameHistory, nameof(GameHistoryModel.ErrorMessage));
        txtErrorMessage.BindToSource(nameof(txtErrorMessage.Exception), _gameHistory, nameof(GameHistoryModel.ErrorException));
        var txtFileErrorMessage = new XErrorTextView(this, nameof(FileErrorMessage));
        txtFileErrorMessage.BindToSource(nameof(txtFileErrorMessage.Exception), this, nameof(FileErrorException));
        
        _txtMessage = Theme2.CenterText("");
        _txtMessage.PaddingAll = 9;
        _txtMessage.Visible = false;
        
        _tourneyStatusSummaryView = new TourneyStatusSummaryView(_gameData, true);
        _tourneyStatusSummaryView.Visible = false;
        
        _detailsView = new XTableLayoutView();
        _detailsView.FillParent = true;
        _detailsView.VerticalScrolling = true;
        _detailsView.SetCellView(0, 0, txtErrorMessage);
        _detailsView.SetCellView(1, 0, txtFileErrorMessage);
        _detailsView.SetCellView(2, 0, _txtMessage);
        _detailsView.SetCellView(3, 0, _tourneyStatusSummaryView, XContentAlignment.MiddleLeft);
        
        _pageLayout.SetCellView(0, 1, _detailsView, XContentAlignment.TopCenter);
    }
    
    /// <summary>
    /// This returns at once if called off the UI thread. Errors and visible content are reset
    /// first, so output from the previous selection never stays on screen.
    /// </summary>
    private async Task ShowSelectedItem()
    {
        if (!XLog.AssertOnUIThread("ShowSelectedItem")) { return; }
        _delayedOnGameHistoryFilesCollectionChanged.Cancel();
        
        GameHistoryFile? gameHistoryFile = _gameHistoryListView.SelectedGameHistoryFile;

        FileErrorMessage = "";
        FileErrorException = null;

        _txtMessage.Visible = false;
        _tourneyStatusSummaryView.Visible = false;
        
        if (gameHistoryFile == null)
        {
            // The help text is shown only once IsFirstAppearanceFinished is true. With no
            // selection, the buttons are disabled either way.
            if (IsFirstAppearanceFinished)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("Game results will be saved here and available for adding to a poker league or for exporting to CSV file.");
                sb.AppendLine();
                sb.AppendLine("A new set of game results will be created when players are added to the game, and when the timer is started or there is a winner.");
                sb.AppendLine();
                sb.AppendLine($"Game results will be updated until the game is reset. A maximum of {GameHistoryModel.MaxGameFiles} games will be saved.");
                _txtMessage.Text = sb.ToString();
                _txtMessage.Visible = true;
            }
            EnableButtons = false;
            return;
        }
        EnableButtons = true;
        
        try
        {
            // A missing file only shows a note, and loading is still attempted. If it throws, the
            // failure becomes a file error in the catch.
            if (!File.Exists(gameHistoryFile.PathAndFilename))
            {
                _txtMessage.Text = "File not available";
                _txtMessage.Visible = true;
            }
            
            await gameHistoryFile.GetGameDataAsync(_gameData);
            _tourneyStatusSummaryView.Refresh();
            _tourneyStatusSummaryView.Visible = true;
        }
        catch (Exception exception)
        {
            XLog.Error(exception);
            FileErrorMessage = "Failed to read game file:\n" + exception.Message;
            FileErrorException = exception;
        }
    }

    /// <summary>
    /// The checks run in order: the league finishes initialising, the league can take a game, the
    /// file exists, the game has entries, a current season exists, the game is not already in it,
    /// and the user confirms. The finally re-enables the buttons after every early return.
    /// </summary>
    private async void DoAddResultsToLeague()
    {
        EnableButtons = false;
        try
        {
            LeagueManager leagueManager = ControlsViewModel.LeagueManager;
            
            await leagueManager.WaitForInitialiseToFinishAsync();
        
            if (!await leagueManager.CheckCanAddGame()) { return; }

            GameHistoryFile? gameHistoryFile = _gameHistoryListView.SelectedGameHistoryFile;
            if (gameHistoryFile == null || !File.Exists(gameHistoryFile.PathAndFilename))
            {
                await XMessageBox.ShowMessageAsync("Game results not available!", "Error", XMessageBoxButtons.Ok);
                return;
            }

            // This loads a separate copy of the game instead of reusing the shared _gameData.
            GameHistoryData? game = await gameHistoryFile.GetGameDataAsync();
            if (game == null || game.EntryCount == 0)
            {
                await XMessageBox.ShowMessageAsync("Game results not available!", "Error", XMessageBoxButtons.Ok);
                return;
            }
            
            var currentSeason = leagueManager.CurrentSeason;
            if (!XLog.AssertNotNull(currentSeason, "CurrentSeason", "DoAddResultsToLeague")) { return; }
            if (currentSeason.ContainsGame(game))
            {
                await XMessageBox.ShowMessageAsync("Game has already been added to the current season.", "Error", XMessageBoxButtons.Ok);
                return;
            }

            var title = "Game: " + XUtils.ToLongDateStringWithDayOfWeek(game.GameStarted);
            if (!await XMessageBox.ShowMessageAsync(
                $"Add results from this game to the following League/Season?\n" +
                $"  {currentSeason.ParentLeague.LeagueName}\n" +
                $"  {currentSeason.SeasonName}",
                title, XMessageBoxButtons.OkCancel))
            {
                return;
            }

            if (!await leagueManager.AddGameToCurrentSeasonAsync(game))
            {
                await XMessageBox.ShowMessageAsync("Failed to add game.", "Error", XMessageBoxButtons.Ok);
                return;
            }
            
            await XMessageBox.ShowMessageAsync("Game added to current League/Season.", "Success", XMessageBoxButtons.Ok);
            return;
        }
        catch (Exception exception)
        {
            XLog.Error(exception);
            await XMessageBox.ShowErrorMessageAsync(exception);
        }
        finally
        {
            EnableButtons = true;
        }
    }
    
    /// <summary>
    /// Copies the selected history file's text unchanged into the chosen file, defaulting to the
    /// history file's own name. Results are reported through notifications instead of a status
    /// line.
    /// </summary>
    private async void DoExportGameStatusFile()
    {
        GameHistoryFile? gameHistoryFile = _gameHistoryListView.SelectedGameHistoryFile;
        if (!XLog.AssertNotNull(gameHistoryFile, "gameHistoryFile", "DoExportGameStatusFile")) { return; }
        
        try
        {
            string? defaultExportFileName = Path.GetFileName(gameHistoryFile.PathAndFilename);

            var appSettings = XPlatform.AppSettings();
            string? startingPath = appSettings.GetString("ExportGameStatus.StartingPath", null);
            XFileData? fileData = await XPlatform.Native.PickCsvFileForSaving(defaultExportFileName, startingPath);
            if (fileData == null)
            {
                XPlatform.NotificationMessage("Export Cancelled");
                return;
            }
            
            // The file is read synchronously on the UI thread before the asynchronous write.
            string status = File.ReadAllText(gameHistoryFile.PathAndFilename);
            await fileData.WriteTextFileAsync(status);
            
            XPlatform.NotificationMessage("File Exported");
            
            try
            {
                string? exportPath = Path.GetDirectoryName(fileData.FilePath);
                if (startingPath != exportPath)
                {
                    appSettings.SetString("ExportGameStatus.StartingPath", exportPath);
                }
            }
            catch (Exception exception)
            {
                XLog.Error(exception);
            }
        }
        catch (Exception exception)
        {
            XLog.Error(exception);
            XMessageBox.ShowMessage(exception.Message, "Error");
        }
    }
    
    /// <summary>
    /// Nothing here re-enables the buttons after the delete. That happens only when
    /// ShowSelectedItem next runs and finds a selected file.
    /// </summary>
    private async void DoDeleteGameAsync()
    {
        GameHistoryFile? gameHistoryFile = _gameHistoryListView.SelectedGameHistoryFile;
        if (!XLog.AssertNotNull(gameHistoryFile, "gameHistoryFile", "DoDeleteGameAsync")) { return; }
        // The confirmation text is built from _gameData, so this checks that the loaded data
        // belongs to the selected file.
        if (!XLog.Assert(_gameData != null && _gameData.GameStarted == gameHistoryFile.TournamentStartDateTime, "DoDeleteGameAsync", "DoDeleteGameAsync")) { return; }

        if (!await XMessageBox.ShowMessageAsync($"Delete game '{XUtils.ToLongDateStringWithDayOfWeek(_gameData.GameStarted)} {_gameData.GameStarted.ToShortTimeString()}'?", "Delete Game?", XMessageBoxButtons.OkCancel))
        {
            return;
        }

        EnableButtons = false;
        await _gameHistory.DeleteFileAsync(gameHistoryFile);
    }
}
