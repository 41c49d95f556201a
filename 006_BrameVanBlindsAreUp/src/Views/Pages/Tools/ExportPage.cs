/*
 * Lets the user choose which settings to export and writes them to a CSV file. The constructor
 * sets up a scrolling layout. The button bar adds Export plus select-all and select-none buttons
 * that act on a shared selection model. On first appearance the page creates that model and builds
 * the status and selection sections. The Export button is enabled only while something is
 * selected. DoExport checks storage permission, picks a file and exports to it, then reports the
 * result in the status text and remembers the chosen folder.
 */
using System;
using System.IO;
using static XLib.XPlatform;
using XLib;
using XLib.Drawing;
using XLib.IO;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.Views.Pages.Tools.ImportExport;
using static System.Environment;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class ExportPage : XPageBaseView
    {
        public ExportPage(ViewModels.XPagesViewModel controlsViewModel)
            : base("ExportPage", controlsViewModel)
        {
            Title = "Export Settings";

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;
            ContentView = _pageLayout;
        }

        protected override void InitButtonBarButtons()
        {
            // The button is kept in a field because UpdateExportButtonState toggles its Enabled
            // state whenever the selection changes.
            _btnExport = ButtonBar.AddButton("Export...", DoExport);

            ButtonBar.AddEmptyButtonSpace();

            var btnSelectAll = ButtonBar.AddSmallImageButton("", "SelectAll.png", onClick: () =>
            {
                _exportSelectionModel.SelectAll();
            });

            var btnSelectNone = ButtonBar.AddSmallImageButton("", "SelectNone.png", onClick: () =>
            {
                _exportSelectionModel.SelectNone();
            });
            ButtonBar.SetCellAlignment(btnSelectAll, XContentAlignment.MiddleRight);
            ButtonBar.SetCellAlignment(btnSelectNone, XContentAlignment.MiddleLeft);
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            _exportSelectionModel = new SettingsSelectionExport(BlindsModel, "Export");
            // Any property change raised by the selection model re-evaluates whether Export is
            // allowed.
            _exportSelectionModel.PropertyChanged += (s, e) => UpdateExportButtonState();

            AddSection(_pageLayout, AddStatusSection);
            AddSection(_pageLayout, AddSelectionSection);
            AddEndOfPage(_pageLayout);
        }

        void AddStatusSection()
        {
            _txtExportStatus = Theme2.Text("Select 'Export...' to start.");

            _pageLayout.Add(Theme2.Heading("Export Status"));
            _pageLayout.Add(_txtExportStatus);
        }

        void AddSelectionSection()
        {
            _exportSelectionView = new ExportSelectionView(_exportSelectionModel);
            _pageLayout.Add(_exportSelectionView);

            // Sets the initial enabled state once the view exists, since later updates only come
            // through the PropertyChanged handler. It needs _btnExport to have been created
            // already.
            UpdateExportButtonState();
        }

        void UpdateExportButtonState()
        {
            // An empty selection disables Export, so an export with nothing to write can't be
            // started.
            _btnExport.Enabled = _exportSelectionModel.IsAnySelected(BlindsModel.BlindSchedule);
        }

        async void DoExport()
        {
            // DoExport passes itself as the callback to the permission request. When the call
            // returns false, this run stops here.
            if (!RequestReadExternalStorage(DoExport))
                return;

            try
            {
                SetExportStatus("Selecting export file...", Theme.NormalTextColor);

                // A null default means no folder is remembered yet, so the picker is given null as
                // its starting path.
                var startingPath = AppSettings(true).GetString("Export.StartingPath", null);

                XFileData fileData = await Native.PickCsvFileForSaving("BlindsAreUp.csv", startingPath);
                // A null result is treated as a cancellation: nothing is written and the
                // remembered folder is left unchanged.
                if (fileData == null)
                {
                    SetExportStatus("Export cancelled", Theme.NormalTextColor);
                    return;
                }

                SetExportStatus("Exporting...", Theme.NormalTextColor);

                string error;
                error = await ImportExportOps.ExportCurrentSettings(BlindsModel, fileData, _exportSelectionModel);
                // The export reports failure as a non-null message rather than throwing. Thrown
                // exceptions fall to the outer catch instead.
                if (error != null)
                {
                    SetExportStatus("ERROR: " + error, Theme.ErrorTextColor);
                    XMessageBox.ShowMessage(error, "Error");
                }
                else
                {
                    SetExportStatus("Exported to " + fileData.FileName, Theme.NormalTextColor);
                    XMessageBox.ShowMessage("Selected settings have been exported.", "Export");
                }

                // save path for next time for convenience
                try
                {
                    // Only the directory is remembered, so a chosen folder/BlindsAreUp.csv stores
                    // folder. It is written only when it differs, and it is saved after both
                    // success and a reported error.
                    string newStartingPath = Path.GetDirectoryName(fileData.FilePath);
                    if (startingPath != newStartingPath)
                        AppSettings(true).SetString("Export.StartingPath", newStartingPath);
                }
                catch (Exception ex)
                {
                    // A failure to remember the folder is only logged, so it doesn't turn a
                    // finished export into an error report.
                    XLog.Error(ex);
                }
            }
            catch (Exception ex)
            {
                // Any exception from picking or exporting is logged, then shown both in the status
                // line, in the error color, and in a message box.
                XLog.Error(ex);
                SetExportStatus("ERROR: " + ex.Message, Theme.ErrorTextColor);
                XMessageBox.ShowMessage(ex.Message, "Error");
            }
        }

        void SetExportStatus(string message, Color color)
        {
            _txtExportStatus.Text = message;
            _txtExportStatus.ForeColor = color;
        }
    }
}
