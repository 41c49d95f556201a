/*
 * Exports the league manager's player database and league to a CSV file the user picks. The status
 * text view is created in OnFirstAppearanceBackgroundThread, and DoExport writes to it through
 * SetExportStatus, so it relies on the page having appeared. DoExport opens the save picker at the
 * last used folder and runs the export on a worker task. It reports the result in the status line
 * and a message box, then stores the chosen folder for the next export.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.ViewModels;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using XLib;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class ExportPlayerDatabasePage : XPageBaseView
{
    private XLinearLayoutView _pageLayout;
    private XTextView _txtExportStatus;
    
    public string DefaultExportFilename => "PlayersAndLeague.csv";

    public ExportPlayerDatabasePage(XPageViewType pageType, XPagesViewModel controlsViewModel) : base(pageType, controlsViewModel)
    {
        Title = "Export Player Database and League";
        
        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;
        ContentView = _pageLayout;
    }
    
    protected override void InitButtonBarButtons()
    {
        ButtonBar.AddButton("Export...", DoExport);
        ButtonBar.AddEmptyButtonSpace();
    }
    
    protected override void OnFirstAppearanceBackgroundThread()
    {
        AddSection(_pageLayout, AddStatusSection);
        AddEndOfPage(_pageLayout);
    }
    
    private void AddStatusSection()
    {
        // This field is only assigned here, so SetExportStatus depends on this section having been
        // built.
        _txtExportStatus = Theme2.Text("Select 'Export...' to start.");
        
        _pageLayout.Add(Theme2.Heading("Export Status"));
        _pageLayout.Add(_txtExportStatus);
    }
    
    private void SetExportStatus(string message, Color color)
    {
        _txtExportStatus.Text = message;
        _txtExportStatus.ForeColor = color;
    }
    
    /// <summary>
    /// The outer catch keeps exceptions from the picker or the export inside this async void
    /// handler. It logs them and shows the message in both the status line and a message box.
    /// </summary>
    private async void DoExport()
    {
        try
        {
            SetExportStatus("Selecting export file...", Theme.NormalTextColor);
            var appSettings = XPlatform.AppSettings();
            string? startingPath = appSettings.GetString("PlayerDatabase.ExportPath", null);
            XFileData? fileData = await XPlatform.Native.PickCsvFileForSaving(DefaultExportFilename, startingPath);
            if (fileData == null)
            {
                SetExportStatus("Export cancelled", Theme.NormalTextColor);
                return;
            }
            
            SetExportStatus("Exporting...", Theme.NormalTextColor);
            string? error = null;
            // ExportToFile returns an error message, or null on success. It runs through Task.Run
            // so the UI thread is not blocked, and the result comes back through the captured
            // variable.
            await Task.Run(() => error = LeagueFileOps.ExportToFile(BlindsModel.LeagueManager, fileData));
            if (error != null)
            {
                SetExportStatus("ERROR: " + error, Theme.ErrorTextColor);
                XMessageBox.ShowMessage(error, "Error");
            }
            else
            {
                SetExportStatus("Exported to " + fileData.FileName, Theme.NormalTextColor);
                XMessageBox.ShowMessage("Player Database and League have been exported." +
                    "\n\nIf you exported to a cloud service, check the service notifications for the status of the upload.", "Export");
                // The media browser is told about the new file from a background thread, two
                // seconds after the export finishes.
                XObject.PostToBackgroundThreadDelayed(() => { XPlatform.FileSystem.UpdateMediaBrowser(fileData.FilePath); }, 2000);
            }
            
            // Saving the folder has its own try, so a failure here is only logged and does not
            // override the export result. It also runs after a failed export, and the setting is
            // written only when the folder changed.
            try
            {
                string? exportPath = Path.GetDirectoryName(fileData.FilePath);
                if (startingPath != exportPath)
                {
                    appSettings.SetString("PlayerDatabase.ExportPath", exportPath);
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
}
