/*
 * Replaces the player database with players read from a chosen CSV file. DoImport runs as a
 * guarded sequence: it refuses while the tournament has player status counts, then checks storage
 * access, picks the file, asks for confirmation, imports, stores the folder and reports. Progress
 * and errors go to the status text through SetImportStatus. A successful import ends by moving to
 * the player database page.
 */
using System;
using System.Drawing;
using System.IO;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class ImportPlayerDatabasePage : XPageBaseView
    {
        public ImportPlayerDatabasePage(XPagesViewModel controlsViewModel)
            : base("ImportPlayerDatabasePage", controlsViewModel)
        {
            Title = "Import Player Database";

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;

            ContentView = _pageLayout;
        }

        protected override void InitButtonBarButtons()
        {
            //
            // Layout buttons:
            //
            //	Import Database   *
            //

            ButtonBar.AddButton("Import Database...", DoImport);

            ButtonBar.AddEmptyButtonSpace();
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddStatusSection);

            AddEndOfPage(_pageLayout);
        }

        private void AddStatusSection()
        {
            _txtImportStatus = Theme2.Text("Select 'Import Database...' to start.");

            _pageLayout.Add(Theme2.Heading("Import Status"));
            _pageLayout.Add(_txtImportStatus);
        }

        //
        // Import Player Database
        //

        private async void DoImport()
        {
            // Checked before anything else so no file is picked while a tournament is running.
            if (BlindsModel.GameStatus.HasAnyPlayerStatusCounts)
            {
                await XMessageBox.ShowMessageAsync("Tournament in progress.\n\nPlease Reset the current Tournament before importing a Player Database.", "Import Player Database", XMessageBoxButtons.OK);
                return;
            }

            // When the storage request returns false the method stops; DoImport itself is its
            // argument.
            if (!RequestReadExternalStorage(DoImport))
                return;

            try
            {
                //
                // Read Database File
                //

                SetImportStatus("Selecting import file...");

                // The same setting key is read here for the picker's starting folder and written
                // below after a pick.
                var startingPath = XPlatform.AppSettings().GetString("PlayerDatabase.ExportPath");
                var fileData = await XPlatform.Native.PickCsvFile(startingPath);

                if (fileData == null)
                {
                    SetImportStatus("Import cancelled.");
                    return;
                }

                // This status is set before the confirmation; cancelling replaces it with 'Import
                // cancelled.'
                SetImportStatus("Importing...");

                var confirm = await XMessageBox.ShowMessageAsync("You are about to replace the current player databse with the players from the selected file.\n\nReplace the current Player Database?", "Replace Player Database?", XMessageBoxButtons.OKCancel);
                if (!confirm)
                {
                    SetImportStatus("Import cancelled.");
                    return;
                }

                // A non-null return is an error message; null means the import succeeded.
                var error = await BlindsModel.PlayerDatabase.ImportFromFileAsync(fileData);

                //
                // Update Starting Path
                //

                try
                {
                    // A failure storing the folder is only logged, so it does not turn a finished
                    // import into an error report.
                    var importFolder = Path.GetDirectoryName(fileData.FilePath);
                    if (startingPath != importFolder)
                        XPlatform.AppSettings().SetString("PlayerDatabase.ExportPath", importFolder);
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }


                //
                // Show Status
                //

                if (error != null)
                {
                    // The error appears both in the status line, in the error color, and in a
                    // message box.
                    SetImportStatus($"ERROR: {error}", Theme.ErrorTextColor);
                    XMessageBox.ShowMessage(error, "Error");
                }
                else
                {
                    // Read after the import, so it is the size of the new database; e.g. 25
                    // players from players.csv gives "Imported 25 players from players.csv."
                    var playerCount = BlindsModel.PlayerDatabase.Players.Count;

                    var message = string.Format("Imported {0} players from {1}.", playerCount, fileData.FileName);

                    SetImportStatus(message);

                    // Awaited so the page changes only after the user dismisses the message.
                    await XMessageBox.ShowMessageAsync(message, "Import", XMessageBoxButtons.OK);

                    ControlsViewModel.NavigateTo(XPageViewType.PlayerDatabase);
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                SetImportStatus($"ERROR: {ex.Message}", Theme.ErrorTextColor);
                XMessageBox.ShowMessage(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Uses the normal text color, which resets any earlier error color.
        /// </summary>
        private void SetImportStatus(string message)
        {
            SetImportStatus(message, Theme.NormalTextColor);
        }

        private void SetImportStatus(string message, Color color)
        {
            _txtImportStatus.Text = message;
            _txtImportStatus.ForeColor = color;
        }
    }
}
