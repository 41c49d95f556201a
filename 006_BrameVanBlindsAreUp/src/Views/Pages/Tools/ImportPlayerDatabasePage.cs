/*
 * Replaces the player database and all league and season data with the contents of a CSV file the
 * user picks. The page shows a status line and a read-only progress log, and its one Import button
 * runs DoImport. DoImport refuses while any tournament player counts exist, asks for confirmation
 * and picks the file. It then runs the import off the UI thread while a progress dialog mirrors
 * the status text. Progress messages from the import are appended to the log, and the chosen
 * file's folder becomes the picker's next starting folder.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    using System;
    using System.Drawing;
    using System.Threading.Tasks;
    using BrameVan.BlindsAreUp.Features.League.Data;
    using BrameVan.BlindsAreUp.Models;
    using BrameVan.BlindsAreUp.ViewModels;
    using BrameVan.BlindsAreUp.Views.Main.NavBar;
    using XLib;
    using XLib.IO;
    using XLib.Views;

    public class ImportPlayerDatabasePage : XPageBaseView
    {
        #region Properties

        private XTableLayoutView _pageLayout;
        private XTextView _txtImportStatus;
        private XTextEditView _txtProgress;
        /// <summary>
        /// Created only on the UI thread by ShowImportingDialog and then reused by later imports;
        /// it stays null until an import first reaches the importing step, which SetImportStatus
        /// and HideImportingDialog both allow for.
        /// </summary>
        private XProgressDialogBox _dlgImporting;

        #endregion
        /// <summary>
        /// Both sections must be built before ContentView is assigned: AddStatusSection takes the
        /// first rows, and AddProgressSection places its row after them by reading RowCount.
        /// </summary>
        public ImportPlayerDatabasePage(XPageViewType pageType, XPagesViewModel pageModel) : base(pageType, pageModel)
        {
            this.Title = "Import Player Database and League";
            this._pageLayout = new XTableLayoutView();
            this.AddStatusSection();
            this.AddProgressSection();
            this.ContentView = this._pageLayout;
        }
        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddButton("Import...", this.DoImport, 1);
            ButtonBar.AddEmptyButtonSpace();
        }
        private void AddStatusSection()
        {
            this._txtImportStatus = Theme2.Text("Select 'Import...' to start.");

            // Rows are appended by starting at the current RowCount and post-incrementing, so the
            // heading and the status text land on consecutive rows.
            var row = this._pageLayout.RowCount;
            this._pageLayout.SetRowHeight(row, -1);
            this._pageLayout.SetCellView(row++, 0, Theme2.Heading("Import Status"));

            this._pageLayout.SetRowHeight(row, -1);
            this._pageLayout.SetCellView(row++, 0, this._txtImportStatus);
        }
        private void AddProgressSection()
        {
            this._txtProgress = new XTextEditView();
            this._txtProgress.ReadOnly = true;
            this._txtProgress.WordWrap = true;
            this._txtProgress.BordersAll = 1;
            this._txtProgress.MarginsAll = 5;
            this._txtProgress.ShowScrollBars = true;

            var row = this._pageLayout.RowCount;
            this._pageLayout.SetCellView(row, 0, this._txtProgress);
            this._pageLayout.SetRowHeight(row, -2);
        }
        private void SetImportStatus(string text)
        {
            this.SetImportStatus(text, Theme.NormalTextColor);
        }
        /// <summary>
        /// Writes the page status line and, only while the progress dialog is on screen, copies the
        /// same text into it, so the two agree during an import.
        /// </summary>
        private void SetImportStatus(string text, Color color)
        {
            this._txtImportStatus.Text = text;
            this._txtImportStatus.ForeColor = color;

            if (this._dlgImporting != null && this._dlgImporting.IsShowing)
            {
                this._dlgImporting.Text = text;
            }
        }
        private void ClearProgress()
        {
            this._txtProgress.Clear();
        }
        private void AppendProgress(string message)
        {
            // A null message is reported through the assertion and dropped instead of being
            // appended.
            if (!XLog.AssertArgumentNotNull(message, nameof(message), "AppendProgress")) return;

            // A message containing "error" in any letter case, such as "ERROR: file not found", is
            // shown in the error color; every other message uses the normal text color.
            var color = message.ToLower().Contains("error") ? Theme.ErrorTextColor : Theme.NormalTextColor;
            this._txtProgress.AppendText(message + "\n", color);
        }
        private void ShowImportingDialog(string title)
        {
            //Do this here because it can only be instantiated on the UI thread.
            if (this._dlgImporting == null)
            {
                this._dlgImporting = new XProgressDialogBox("Player Database and League", null, false);
            }
            this._dlgImporting.Text = title;
            this._dlgImporting.Show();
        }
        private void HideImportingDialog()
        {
            this._dlgImporting?.Close();
        }
        /// <summary>
        /// Runs as an async void button handler, so nothing above it catches failures; the outer
        /// try covers every step after the confirmation.
        /// </summary>
        private async void DoImport()
        {
            this.ClearProgress();
            this.SetImportStatus("Starting import process...");

            // While tournament players have recorded counts, replacing the league data is refused
            // outright, with no option to go on.
            if (this.BlindsModel.GameStatus.HasAnyPlayerStatusCounts)
            {
                await XMessageBox.ShowMessageAsync("Tournament in progress.\n\nPlease Reset the current Tournament before replacing the Player Database and League.", "Import", XMessageBoxButtons.Ok);
                return;
            }
            else
            {
                var ok = await XMessageBox.ShowMessageAsync(
                    "You are about to select a file which will be used to replace the current Player Database and all League and Season data.\n\n" +
                    "Continue?", 
                    "Replace Player Database and League?",
                    XMessageBoxButtons.YesNo);
                if (!ok)
                {
                    this.SetImportStatus("Import cancelled.");
                    return;
                }
            }
            try
            {
                this.SetImportStatus("Selecting file to import...");
                var startingPath = XPlatform.AppSettings().GetString("PlayerDatabase.ExportPath");
                var fileData = await XPlatform.Native.PickCsvFile(startingPath);
                if (fileData == null)
                {
                    //Canceled.
                    this.SetImportStatus("Import cancelled.");
                    return;
                }

                this.ShowImportingDialog("Importing...");

                // Set from inside the background task through the closure; a non-null value means
                // the import reported a failure without throwing.
                string error = null;
                try
                {
                    this.SetImportStatus("Importing...");

                    // Created here on the UI thread, so Progress<T> captures that synchronization
                    // context and AppendProgress runs back on the UI thread even though reports
                    // come from the Task.Run worker.
                    var progress = new Progress<string>(s => this.AppendProgress(s));
                    await Task.Run(async () =>
                    {
                        var e = await LeagueFileOps.DeleteLeaguesAndImportFromFile(this.BlindsModel.LeagueManager, fileData, progress);
                        error = e;
                    });
                }
                finally
                {
                    // Runs whether the import succeeded, returned an error or threw, so the dialog
                    // always closes; a thrown exception then carries on to the outer catch.
                    await Task.Delay(500); //Give the dialog time to show before hiding it.
                    this.HideImportingDialog();
                    await Task.Delay(100);
                }

                // Navigation is cleared and the folder is saved whenever the import returned
                // without throwing, even if it reported an error; a failure here is only logged
                // and does not change the import result.
                try
                {
                    //Just do this here to clear away any settings that may have changed.
                    ControlsViewModel.ClearNavigationForTab(AppNavBarTab.League);

                    var path = System.IO.Path.GetDirectoryName(fileData.FilePath);
                    // The setting is written only when the chosen file's folder differs from the
                    // folder the picker started in.
                    if (startingPath != path)
                    {
                        XPlatform.AppSettings().SetString("PlayerDatabase.ExportPath", path);
                    }
                }
                catch (Exception e) { XLog.Error(e); }

                // An error string only switches the status to failed in the error color; its text
                // is not added to the log here.
                if (error != null)
                {
                    this.SetImportStatus("Import failed.", Theme.ErrorTextColor);
                    return;
                }
                this.SetImportStatus("Import finished.");
            }
            catch (Exception e)
            {
                XLog.Error(e);
                this.SetImportStatus("Import failed.", Theme.ErrorTextColor);
                this.AppendProgress("ERROR: "+e.Message);
            }
        }
    }
}
