/*
 * Lists saved game history files newest first in a narrow left column and, for the selected one,
 * shows a tournament status summary in the wider right column, with an Export button that copies
 * the selected file's text to a CSV location the user picks. The constructor builds the two-column
 * layout and binds a list adapter to the game history collection. Collection changes go through a
 * delayed task and selection changes go to OnSelectedItemChanged. During first appearance the
 * details view is built on the UI thread, the file list is loaded, and the selection is refreshed.
 * OnSelectedItemChanged clears error state, then either shows a hint or loads the selected file
 * into the single shared _data object that the summary view displays.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.IO;
using XLib.Views;

//-------------------------------------------------------------------------------------------------

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class GameHistoryPage : XPageBaseView
    {
        //-------------------------------------------------------------------------------------

        public GameHistoryPage (XPagesViewModel controlsViewModel)
            : base ("GameHistoryPage", controlsViewModel)
        {
            // Created once and reused: each selection overwrites it in place through GetDataAsync,
            // and the summary view keeps this same instance, so it only needs Refresh to show new
            // data.
            _data = new GameHistoryFile.Data();

            //---------------------------------------------------------------------------------

            this.Title = "Game History";

            _gameHistory = controlsViewModel.BlindsModel.GameHistory;

            _pageLayout = new XTableLayoutView ("PageLayout") {
                FillParent = true,
            };

            // Both cells start empty so the layout has its two columns before any views exist; the
            // details cell is filled later on the UI thread.
            _pageLayout.SetCellView (0, 0, null);
            _pageLayout.SetCellView (0, 1, null);
            // Gives the list column 25 and the details column 75.
            _pageLayout.SetColumnWidths (new float[] {25, 75});

            //---------------------------------------------------------------------------------

            CreateListView();

            _listViewAdapter = new XListViewAdapter<GameHistoryFile> (_gameHistory.GameHistoryFiles, _listView, CreateGameFileListItem);
            // Compares b to a, the reverse of the usual order, so a game that started later sorts
            // above an earlier one.
            _listViewAdapter.ItemComparison = (a, b) => {
                return b.TournamentStartDateTime.CompareTo (a.TournamentStartDateTime);
            };
            _listViewAdapter.KeepListViewSorted = true;
            // Stays until the first load finishes in OnFirstAppearanceBackgroundThread, which then
            // changes it to "No Game Files".
            _listViewAdapter.EmptyListMessage = "Loading...";

            // Collection changes are not handled directly; each one starts this delayed task,
            // which then calls OnGameHistoryFilesCollectionChanged.
            _delayedOnGameHistoryFilesCollectionChanged = new XDelayedTask (OnGameHistoryFilesCollectionChanged, 50, true);

            _gameHistory.GameHistoryFiles.CollectionChanged += (s, e) => {
                _delayedOnGameHistoryFilesCollectionChanged.Start();
            };

            // The handler awaits the refresh so any exception surfaces inside it rather than on a
            // discarded task.
            _listViewAdapter.SelectedItemChanged += async () => {
                await OnSelectedItemChanged();
            };

            //---------------------------------------------------------------------------------

            FileErrorMessage = "";
            // Set up front so the bound error view starts with no message.
            FileErrorException = null;

            ContentView = _pageLayout;
        }

        //-------------------------------------------------------------------------------------

        string FileErrorMessage { set => Set (value, "FileErrorMessage"); }
        Exception FileErrorException { set => Set (value, "FileErrorException"); }

        //-------------------------------------------------------------------------------------

        protected override void InitButtonBarButtons()
        {
            _btnExport = ButtonBar.AddButton ("Export...", DoExportGameStatusFile);
            // Stays disabled until OnSelectedItemChanged finds a selected file.
            _btnExport.Enabled = false;
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddEmptyButtonSpace();
        }

        //-------------------------------------------------------------------------------------

        protected override async void OnFirstAppearanceBackgroundThread()
        {
            //Have to create the details view on the main thread to get the detail text layouts to calc sizes correctly
            XObject.RunOnUIThreadAndWait (CreateDetailsView);

            // OnSelectedItemChanged returns early unless it runs on the UI thread, so it is
            // marshalled there and waited on; it runs before the file list has been loaded.
            XObject.RunOnUIThreadAndWait (() => OnSelectedItemChanged().Wait());
            
            // Loads the file list. Once the load is done the empty message changes and the
            // selection refresh is posted back to the UI thread.
            await _gameHistory.UpdateGameHistoryFilesAsync();
            _listViewAdapter.EmptyListMessage = "No Game Files";

            XObject.PostToUIThread (async () => await OnSelectedItemChanged());
        }

        //-------------------------------------------------------------------------------------

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // The first appearance is handled by OnFirstAppearanceBackgroundThread; later
            // appearances start a reload without awaiting it and refresh the details for the
            // current selection.
            if (IsFirstAppearanceFinished) {
                _gameHistory.BeginUpdateGameHistoryFilesAsync();
                await OnSelectedItemChanged();
            }
        }

        //=====================================================================================
        //private
        
        //-------------------------------------------------------------------------------------

        void CreateListView()
        {
            _listView = new XListView();
            _listView.BackColor = Theme.ControlsBackColorDark;
            _listView.Borders = new XThickness (0, 0, 1, 0);
            _listView.BorderColor = Theme.LightBorderColor;
            _pageLayout.SetCellView (0, 0, _listView);
        }

        //-------------------------------------------------------------------------------------

        XView CreateGameFileListItem (GameHistoryFile g)
        {
            // Two-line label, date over time, with wrapping off so each part stays on its own
            // line.
            var v = new XTextView (g.TournamentStartDateTime.ToShortDateString() + "\n" + g.TournamentStartDateTime.ToShortTimeString()) { 
                WordWrap = false,
                TextAlign = XContentAlignment.MiddleCenter,
                Padding = new XThickness (0, 12),
            };
            return v;
        }

        //-------------------------------------------------------------------------------------

        void CreateDetailsView()
        {
            // The first error view shows errors from the game history model; the second shows this
            // page's file read errors through FileErrorMessage and FileErrorException.
            var errorsView = new XErrorTextView (_gameHistory, "ErrorMessage");
            errorsView.BindToSource ("Exception", _gameHistory, "ErrorException");

            var errorsView2 = new XErrorTextView (this, "FileErrorMessage");
            errorsView2.BindToSource ("Exception", this, "FileErrorException");

            _txtMessage = Theme2.CenterText ("");
            _txtMessage.PaddingAll = 9;
            _txtMessage.Visible = false;

            _tourneyStatusSummaryView = new TourneyStatusSummaryView (_data);
            _tourneyStatusSummaryView.Visible = false;

            _detailsView = new XTableLayoutView() {
                FillParent = true,
                VerticalScrolling = true
            };

            // Rows top to bottom: history errors, file errors, hint or status message, then the
            // summary.
            _detailsView.SetCellView (0, 0, errorsView);
            _detailsView.SetCellView (1, 0, errorsView2);
            _detailsView.SetCellView (2, 0, _txtMessage);
            _detailsView.SetCellView (3, 0, _tourneyStatusSummaryView, XContentAlignment.MiddleLeft);

            _pageLayout.SetCellView (0, 1, _detailsView, XContentAlignment.TopCenter);
        }

        //-------------------------------------------------------------------------------------

        async void OnGameHistoryFilesCollectionChanged()
        {
            await OnSelectedItemChanged();
        }

        //-------------------------------------------------------------------------------------

        async Task OnSelectedItemChanged()
        {
            // Returns silently when called off the UI thread, since it touches views directly.
            if (!XLog.AssertOnUIThread())
                return;

            var g = _listViewAdapter.SelectedItem;

            // Reset before every load so a previous file's error, message or summary doesn't stay
            // visible.
            FileErrorMessage = "";
            FileErrorException = null;

            _txtMessage.Visible = false;
            _tourneyStatusSummaryView.Visible = false;

            if (g == null) {
                // The hint appears only after first appearance. The "Select a Game Date" prefix is
                // added only when files exist to choose from.
                if (IsFirstAppearanceFinished) {
                    var text = "";

                    if (_gameHistory.GameHistoryFiles.Count > 0)
                        text = "Select a Game Date\n\n";

                    text += "A new game file will be created in Player Database mode, when players are added to the tournament, and the timer is started.";

                    _txtMessage.Text = text;
                    _txtMessage.Visible = true;
                }

                _btnExport.Enabled = false;
                return;
            }

            _btnExport.Enabled = true;

            try {
                // The message is shown, but loading still proceeds; a failure from GetDataAsync is
                // reported through the catch below.
                if (!File.Exists (g.PathAndFilename)) {
                    _txtMessage.Text = "File not available";
                    _txtMessage.Visible = true;
                }

                await g.GetDataAsync (_data);

                _tourneyStatusSummaryView.Refresh();
                _tourneyStatusSummaryView.Visible = true;

            } catch (Exception x) {
                XLog.Error (x);
                FileErrorMessage = "Failed to read game file:\n" + x.Message;
                FileErrorException = x;
            }
        }

        //-------------------------------------------------------------------------------------

        async void DoExportGameStatusFile()
        {
            var gameHistoryFile = _listViewAdapter.SelectedItem;

            if (!XLog.AssertNotNull (gameHistoryFile, "gameHistoryFile"))
                return;

            // When the storage request returns false, the export ends here with a cancel notice.
            if (!RequestReadExternalStorage (DoExportGameStatusFile)) {
                XPlatform.NotificationMessage ("Export Cancelled");
                return;
            }

            try {
                // Suggests the source file's own name, starting in the folder saved after the last
                // successful export.
                var startingFilename = Path.GetFileName (gameHistoryFile.PathAndFilename);
                var startingPath = XPlatform.AppSettings(true).GetString ("ExportGameStatus.StartingPath");

                XFileData fileData = await XPlatform.Native.PickCsvFileForSaving (startingFilename, startingPath);

                // A null result means the user closed the picker without choosing a destination.
                if (fileData == null) {
                    XPlatform.NotificationMessage ("Export Cancelled");
                    return;
                }

                // The whole game file is read as text and written to the destination unchanged.
                var text = File.ReadAllText (gameHistoryFile.PathAndFilename);

                await fileData.WriteFileAsync (text);

                XPlatform.NotificationMessage ("File Exported");

                //Set starting path...
                try {
                    // Has its own try so that failing to save the folder setting only logs and
                    // doesn't raise an error box after the file was already exported.
                    string newStartingPath = Path.GetDirectoryName (fileData.FilePath);
                    if (startingPath != newStartingPath)
                        XPlatform.AppSettings(true).SetString ("ExportGameStatus.StartingPath", newStartingPath);
                } catch (Exception x) {
                    XLog.Error (x);
                }
            } catch (Exception x) {
                // Any read, pick or write failure is logged and shown to the user in a message
                // box.
                XLog.Error (x);
                XMessageBox.ShowMessage (x.Message, "Error");
            }
        }

        //-------------------------------------------------------------------------------------

        TourneyStatus _data;
    }
}
