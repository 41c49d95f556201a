/*
 * Imports a game from a CSV file and previews it before the owning page uses it. DoSelectFile lets
 * the user pick a file and remembers its folder in app settings. It then reads the lines, parses
 * them into a new GameHistoryData, and reports errors and status. A file with entries is exposed
 * through GameHistoryData and shown as a TourneyStatusSummaryView inside a bordered scrolling
 * wrapper. Three bindable properties drive the button's enabled state and the status and error
 * lines. SetStatusWorking and SetStatusFinished turn the button off and back on around the import,
 * and Reset returns every part to its starting state.
 */
using System;
using System.Text;

using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.League.ViewModels;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;

using XLib;
using XLib.Views;
using XLib.Protocol;
using XLib.Drawing;
using System.IO;
using XLib.IO;
using BrameVan.BlindsAreUp.Views;
using BrameVan.BlindsAreUp.Features.League.Views.PageViews;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class ImportGameTabView : XTableLayoutView
    {
        private readonly XPagesViewModel _pagesViewModel;
        /// <summary>
        /// Holds the preview of a parsed game; it stays hidden until a file yields entries.
        /// </summary>
        private XTableLayoutView _gameDataViewWrapper;

        /// <summary>
        /// Stays null until an import yields entries; Reset and an empty import set it back to
        /// null.
        /// </summary>
        public GameHistoryData? GameHistoryData { get; private set; }
        /// <summary>
        /// Stored through Get/Set, so the views bound to these properties in the constructor update
        /// whenever a value is assigned.
        /// </summary>
        private bool SelectFileButtonEnabled { get => GetBool(false); set => Set(value); }
        private string StatusText { get => GetString(""); set => Set(value); }
        private string ErrorText { get => GetString(""); set => Set(value); }


        public ImportGameTabView(XPagesViewModel pagesViewModel)
        {
            _pagesViewModel = pagesViewModel;

            var selectFileButton = XPageBaseView.NewThinButton("Select File...", DoSelectFile);
                selectFileButton.BindEnabledTo(this, PropertyName.Of(() => SelectFileButtonEnabled));
            
            var statusText = new XTextView();
                statusText.BindTextTo(this, PropertyName.Of(() => StatusText));
                // The status line is visible only while StatusText is non-empty; the error line
                // below follows the same rule, so setting ErrorText to null hides it.
                statusText.BindVisibleTo(this, PropertyName.Of(() => StatusText), XConverters.StringNotNullOrEmpty);

            var errorText = new XTextView();
                errorText.ForeColor = Theme.ErrorTextColor;
                errorText.BindTextTo(this, PropertyName.Of(() => ErrorText));
                errorText.BindVisibleTo(this, PropertyName.Of(() => ErrorText), XConverters.StringNotNullOrEmpty);

            _gameDataViewWrapper = new XTableLayoutView();
            _gameDataViewWrapper.BordersAll = 1;
            _gameDataViewWrapper.BorderColor = Theme.LightBorderColor;
            _gameDataViewWrapper.WidthFillParent = true;
            _gameDataViewWrapper.VerticalScrolling = true;
            _gameDataViewWrapper.Visible = false;

            int rowIndex = 0;
            SetCellView(rowIndex++, 0, selectFileButton);
            SetCellView(rowIndex++, 0, statusText);
            SetCellView(rowIndex++, 0, errorText);
            SetCellView(rowIndex++, 0, _gameDataViewWrapper);
            SetRowHeight(rowIndex - 1, -2);

            // Called after the bindings exist so the initial values reach the bound views.
            Reset();
        }

        
        public void Reset()
        {
            SelectFileButtonEnabled = true;
            StatusText = "File: (not selected)";
            ErrorText = null;

            GameHistoryData = null;
            _gameDataViewWrapper.Clear();
            _gameDataViewWrapper.Visible = false;
        }


        /// <summary>
        /// Disables the file button while an import runs, so a second import cannot start before
        /// SetStatusFinished re-enables it.
        /// </summary>
        private void SetStatusWorking(string message)
        {
            SelectFileButtonEnabled = false;
            StatusText = message;
        }


        private void SetStatusFinished(string message)
        {
            SelectFileButtonEnabled = true;
            StatusText = message;
        }
        

        private async void DoSelectFile()
        {
            try
            {
                // Clears the previous attempt's errors before a new file is chosen.
                this.ErrorText = null;

                // Starts the picker in the last folder used; if no folder is stored yet, the
                // default is null.
                var startingPath = XPlatform.AppSettings(true).GetString("League.GameImportPath", null);
                var fileData = await XPlatform.Native.PickCsvFile(startingPath);
                // A null result means the picker was cancelled; the button stays enabled and no
                // earlier import data is touched.
                if (fileData == null)
                {
                    SetStatusFinished("File selection cancelled.");
                    return;
                }

                // Remember folder path
                try {
                    var folderPath = Path.GetDirectoryName(fileData.FilePath);
                    if (startingPath != folderPath) {
                        XPlatform.AppSettings(true).SetString("League.GameImportPath", folderPath);
                    }
                } catch (Exception ex) {
                    XLog.Error(ex);
                }


                SetStatusWorking("Reading file...");
                var lines = await XCsvFile.ReadCsvLinesAsync(fileData);
                
                var gameHistoryData = new GameHistoryData(null);

                // Waits one second before parsing, so "Reading file..." stays on screen at least
                // that long.
                await XObject.PauseAsync(1000);

                await gameHistoryData.ReadGameDataAsync(lines);

                var errorCount = gameHistoryData.Errors.Count;
                if (errorCount > 0)
                {
                    var errorsText = new StringBuilder();
                    errorsText.AppendLine($"{errorCount} error(s) reading file:");

                    // Lists at most six errors and then a count of the rest; for example, 9 errors
                    // give a header, six error lines, and "(plus 3 more)".
                    for (int ii = 0; ii < errorCount; ii++)
                    {
                        if (ii == 6)
                        {
                            errorsText.AppendLine($"(plus {errorCount - 6} more)");
                            break;
                        }

                        errorsText.AppendLine(gameHistoryData.Errors[ii]);
                    }

                    ErrorText = errorsText.ToString();
                }

                var statusText = new StringBuilder();
                statusText.Append("File: ");
                statusText.AppendLine(Path.GetFileName(fileData.FileName));

                // Both the entry count and the player entries must be non-zero for the game to be
                // accepted; parse errors can still be shown next to an accepted preview.
                if (gameHistoryData.EntryCount == 0 || gameHistoryData.PlayerEntries.Count == 0)
                {
                    statusText.AppendLine("Cannot find any valid entries in file!");

                    GameHistoryData = null;
                    _gameDataViewWrapper.Clear();
                    _gameDataViewWrapper.Visible = false;
                }
                else
                {
                    statusText.AppendLine();
                    statusText.AppendLine("Select OK to add to this game to the current Season.");

                    GameHistoryData = gameHistoryData;

                    var tourneyStatusSummaryView = new TourneyStatusSummaryView(gameHistoryData);
                    tourneyStatusSummaryView.Refresh();

                    // Putting the preview into cell 0,0 replaces any earlier preview;
                    // RequiresLayout is needed because the wrapper has just become visible.
                    _gameDataViewWrapper.SetCellView(0, 0, tourneyStatusSummaryView, XContentAlignment.TopCenter);
                    _gameDataViewWrapper.Visible = true;
                    RequiresLayout();
                }

                SetStatusFinished(statusText.ToString());
            }
            catch (Exception ex)
            {
                // Any failure is logged and its message shown as the error, and the emptied status
                // hides the status line; SetStatusFinished re-enables the button.
                XLog.Error(ex);
                ErrorText = ex.Message;
                SetStatusFinished("");
            }
        }
    }
}
