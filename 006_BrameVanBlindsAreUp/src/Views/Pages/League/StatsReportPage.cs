/*
 * Shows one stats report, taken from the league page model, in a format chosen by tab buttons: web
 * page, HTML table or comma separated data. The selected tab index is held in SelectedFormatIndex,
 * and its change handler redraws the report, enables Copy for every format except the web page,
 * and saves the format name in the app settings. InitButtonBarButtons restores that saved name.
 * Copy and Save each fetch the report data, render it in the chosen format and send it to the
 * clipboard or to a file the user picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrameVan.BlindsAreUp.Features.League.Stats;
using BrameVan.BlindsAreUp.Features.League.Views.Stats;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using XLib;
using XLib.Drawing;
using XLib.Dialogs;
using XLib.IO;
using XLib.Net;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.League;

public class StatsReportPage : BaseNavPage
{
	private StatsReportView _statsReportView;
	private XView _btnCopy;
	private XView _btnSave;

	/// <summary>
	/// Defaults to 0; its binding in the constructor calls OnSelectedFormatIndexChanged on every
	/// change.
	/// </summary>
	private int SelectedFormatIndex { get => Get(0); set => Set(value); }
    /// <summary>
    /// Holds the formats in tab order, so a tab index is also an index into this list.
    /// </summary>
    private List<ReportFormat> ReportFormatOptions = new List<ReportFormat>();

	public StatsReportPage(XPageViewType viewType, XPagesViewModel viewModel)
		: base(viewType, viewModel)
    {
        Title = "Stats Report";
        ShowBreadcrumbsInTitle = false;

        _statsReportView = new StatsReportView();

        Bind(nameof(SelectedFormatIndex), OnSelectedFormatIndexChanged);
        ContentView = _statsReportView;
    }
    
    protected override void InitButtonBarButtons()
    {
        void AddFormatTabButton(ReportFormat format)
        {
            ReportFormatOptions.Add(format);
            // Spaces become newlines, so each tab label wraps one word per line.
            ButtonBar.AddTabButton(format.FormatName.Replace(" ", "\n"));
        }

        AddFormatTabButton(ReportFormat.WebPage);
        AddFormatTabButton(ReportFormat.HtmlTable);
        AddFormatTabButton(ReportFormat.CommaSeparatedData);

        try
        {
            // Restores the last used format. A saved name that is not in the list makes IndexOf
            // return -1, which the next check turns into 0; any exception is logged and leaves the
            // index at its default.
            SelectedFormatIndex = ReportFormatOptions.IndexOf(ReportFormat.FromName(XPlatform.AppSettings(true).GetString("StatsReports.SelectedFormat", null)));
        }
        catch (Exception e)
        {
            XLog.Error(e);
        }
        if (SelectedFormatIndex == -1)
            SelectedFormatIndex = 0;

        _btnCopy = ButtonBar.NewButton("", "Copy to\nClipboard", false, OnCopyToClipboard);
        _btnSave = ButtonBar.NewButton("", "Save to\nFile...", false, OnSaveAs);
        ButtonBar.AddEmptySpace();
        ButtonBar.AddButton(_btnCopy);
        ButtonBar.AddButton(_btnSave);

        // Ties the bar's selected tab to SelectedFormatIndex.
        ButtonBar.BindToSource(nameof(ButtonBar.SelectedTabButtonIndex), this, nameof(SelectedFormatIndex));
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        RefreshReportView();
    }

    public override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clears the shown report when the page is left; OnAppearing reloads it from the league
        // page model.
        _statsReportView.Report = null;
    }

    private void OnSelectedFormatIndexChanged()
    {
        RefreshReportView();

        _btnCopy.Enabled = _statsReportView.ReportFormat != null && _statsReportView.ReportFormat != ReportFormat.WebPage;

        XPlatform.AppSettings(true).SetString("StatsReports.SelectedFormat", _statsReportView.ReportFormat?.FormatName);
    }

    private void RefreshReportView()
    {
        _statsReportView.Report = ControlsViewModel.LeaguePageModel.StatsReport;
        _statsReportView.ReportConfig = ControlsViewModel.LeaguePageModel.StatsReportConfig;
        Title = _statsReportView.Report?.GetTitle(ControlsViewModel.LeaguePageModel.StatsReportConfig) ?? "Stats Report";

        int selOption = SelectedFormatIndex;
        // An index outside the list, such as -1, falls back to the web page format.
        _statsReportView.ReportFormat = (selOption >= 0 && selOption < ReportFormatOptions.Count) ? ReportFormatOptions[selOption] : ReportFormat.WebPage;
    }

    /// <summary>
    /// For an HTML format the clipboard gets the HTML plus a tab separated version of the same data
    /// as text; other formats go on as plain text. Any failure is logged rather than shown.
    /// </summary>
    private async void OnCopyToClipboard()
    {
        try
        {
            var config = _statsReportView.ReportConfig;
            var report = _statsReportView.Report;
	        var selectedFormat = _statsReportView.ReportFormat;

            var data = await report.GetData(config);
            var output = await selectedFormat.GetOutput(report, data);
            if (selectedFormat.MimeType == "text/html")
            {
                var textData = await ReportFormat.TabSeparatedData.GetOutput(report, data);

                await XPlatform.Native.SetClipboardHtmlAsync(output, textData);
            }
            else
            {
                await XPlatform.Native.SetClipboardTextAsync(output);
            }

            XPlatform.NotificationMessage("Copied to Clipboard");
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
        }
    }

    /// <summary>
    /// Renders the report, asks the user where to save it starting from the last used folder,
    /// writes the text, and remembers the folder for next time.
    /// </summary>
    private async void OnSaveAs()
    {
        try
        {
            var config = _statsReportView.ReportConfig;
            var report = _statsReportView.Report;
	        var selectedFormat = _statsReportView.ReportFormat;

            var data = await report.GetData(config);
            var output = await selectedFormat.GetOutput(report, data);

            var fileExtension = XMediaTypeNames.GetFileExtension(selectedFormat.MimeType);
            var defaultFilename = report.GetDefaultFilename(config) + fileExtension;
            string startingPath = XPlatform.AppSettings(true).GetString("StatsReports.SavePath", null);

            XFileData fileData = null;

            // Only HTML and CSV have a save picker. Any other type is logged and leaves fileData
            // null, which ends the method the same way as a cancelled picker.
            if (selectedFormat.MimeType == "text/html")
            {
                fileData = await XPlatform.Native.PickHtmlFileForSaving(defaultFilename, startingPath);
            }
            else if (selectedFormat.MimeType == "text/csv")
            {
                fileData = await XPlatform.Native.PickCsvFileForSaving(defaultFilename, startingPath);
            }
            else
            {
                XLog.InternalError("Attempt to save unsupported file type: '" + selectedFormat.MimeType + "'");
            }
            if (fileData == null)
                return;

            using (var outStream = fileData.GetStream())
            {
                using (var sw = new StreamWriter(outStream, XFile.UTF8Unmarked))
                {
                    await sw.WriteAsync(output);
                    await sw.FlushAsync();
                    await outStream.FlushAsync();
                    sw.Close();
                    outStream.Close();
                }
            }
            XPlatform.FileSystem.UpdateMediaBrowser(fileData.FilePath);

            // Kept in its own try so that a failure to store the folder is logged after the file
            // has already been written.
            try
            {
                string newSavePath = Path.GetDirectoryName(fileData.FilePath);
                if (startingPath != newSavePath)
                    XPlatform.AppSettings(true).SetString("StatsReports.SavePath", newSavePath);
            }
            catch (Exception ex1)
            {
                XLog.Error(ex1);
            }
        }
        catch (Exception ex)
        {
            XLog.Error(ex);
        }
    }

}
