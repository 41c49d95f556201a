/*
 * Exports a user-chosen subset of the current settings to a CSV file. On first appearance, a
 * SettingsSelectionExport model is built over BlindsModel and shown in an ExportSelectionView.
 * Every property change on that model re-evaluates whether Export is enabled, so the button is off
 * while nothing is selected for the current blind schedule. The select-all and select-none buttons
 * act on the same model, which exists only after first appearance. DoExport picks a file starting
 * at the last used folder, passes the selection to ImportExportOps.ExportCurrentSettings, shows
 * the returned error or a success message, and remembers the folder.
 */
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.ViewModels;
using System;
using System.Drawing;
using System.IO;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Pages.Tools.ImportExport;
using XLib;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class ExportSettingsPage : XPageBaseView
{
    private XLinearLayoutView _pageLayout;
    private XTextView _txtExportStatus;
    /// <summary>
    /// Kept so UpdateExportButtonState can toggle it. It is assigned in InitButtonBarButtons.
    /// </summary>
    private XView _btnExport;
    private SettingsSelectionExport _exportSelectionModel;
    private ExportSelectionView _exportSelectionView;
    
    public ExportSettingsPage(XPageViewType pageType, XPagesViewModel controlsViewModel) : base(pageType, controlsViewModel)
    {
        Title = "Export Settings";
        
        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;
        ContentView = _pageLayout;
    }
    
    protected override void InitButtonBarButtons()
    {
        _btnExport = ButtonBar.AddButton("Export...", DoExport);
        ButtonBar.AddEmptyButtonSpace();
        
        // These lambdas read _exportSelectionModel when clicked, not when the buttons are created,
        // so they see the model created in OnFirstAppearanceBackgroundThread.
        XView btnSelectAll = ButtonBar.AddSmallImageButton("", "SelectAll.png", () => { _exportSelectionModel.SelectAll(); });
        XView btnSelectNone = ButtonBar.AddSmallImageButton("", "SelectNone.png", () => { _exportSelectionModel.SelectNone(); });
        ButtonBar.SetCellAlignment(btnSelectAll, XContentAlignment.MiddleRight);
        ButtonBar.SetCellAlignment(btnSelectNone, XContentAlignment.MiddleLeft);
    }
    
    protected override void OnFirstAppearanceBackgroundThread()
    {
        _exportSelectionModel = new SettingsSelectionExport(BlindsModel, "Export");
        // Any property change, whatever its name, triggers a fresh enable check.
        _exportSelectionModel.PropertyChanged += (_, _) => { UpdateExportButtonState(); };
        
        AddSection(_pageLayout, AddStatusSection);
        AddSection(_pageLayout, AddSelectionSection);
        AddEndOfPage(_pageLayout);
    }
    
    private void AddStatusSection()
    {
        _txtExportStatus = Theme2.Text("Select 'Export...' to start.");

        _pageLayout.Add(Theme2.Heading("Export Status"));
        _pageLayout.Add(_txtExportStatus);
    }
    
    private void AddSelectionSection()
    {
        _exportSelectionView = new ExportSelectionView(_exportSelectionModel);
        _pageLayout.Add(_exportSelectionView);
        // This is called once here so the button matches the initial selection before any change
        // event fires.
        UpdateExportButtonState();
    }
    
    private void UpdateExportButtonState()
    {
        // The selection is checked against the current blind schedule, so what counts as selected
        // depends on the schedule.
        _btnExport.Enabled = _exportSelectionModel.IsAnySelected(BlindsModel.BlindSchedule);
    }
    
    /// <summary>
    /// This follows the same flow as the player database export, but awaits ExportCurrentSettings
    /// directly instead of wrapping it in Task.Run. A failure raised anywhere ends in the outer
    /// catch.
    /// </summary>
    private async void DoExport()
    {
        try
        {
            SetExportStatus("Selecting export file...", Theme.NormalTextColor);
            
            var appSettings = XPlatform.AppSettings();
            string? startingPath = appSettings.GetString("Export.StartingPath", null);
            XFileData? fileData = await XPlatform.Native.PickCsvFileForSaving("BlindsAreUp.csv", startingPath);
            if (fileData == null)
            {
                SetExportStatus("Export cancelled", Theme.NormalTextColor);
                return;
            }
            
            SetExportStatus("Exporting...", Theme.NormalTextColor);

            // The call returns an error message, or null on success.
            string? error = await ImportExportOps.ExportCurrentSettings(BlindsModel, fileData, _exportSelectionModel);
            if (error != null)
            {
                SetExportStatus("ERROR: " + error, Theme.ErrorTextColor);
                XMessageBox.ShowMessage(error, "Error");
            }
            else
            {
                SetExportStatus("Exported to " + fileData.FileName, Theme.NormalTextColor);
                XMessageBox.ShowMessage("Selected settings have been exported." +
                    "\n\nIf you exported to a cloud service, check the service notifications for the status of the upload.", "Export");
                XObject.PostToBackgroundThreadDelayed(() => { XPlatform.FileSystem.UpdateMediaBrowser(fileData.FilePath); }, 2000);
            }

            // The folder is remembered under its own settings key, separately from the other
            // exports. It is written only when it changed, and a failure is just logged.
            try
            {
                string? exportPath = Path.GetDirectoryName(fileData.FilePath);
                if (startingPath != exportPath)
                {
                    appSettings.SetString("Export.StartingPath", exportPath);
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
            SetExportStatus("ERROR: " + exception.Message, Theme.ErrorTextColor);
            XMessageBox.ShowMessage(exception.Message, "Error");
        }
    }
    
    /// <summary>
    /// This needs AddStatusSection to have run, since _txtExportStatus is created there.
    /// </summary>
    private void SetExportStatus(string message, Color color)
    {
        _txtExportStatus.Text = message;
        _txtExportStatus.ForeColor = color;
    }

}
