/*
 * Renders a stats report in an embedded web view. Any change to the config, report or format
 * schedules a delayed refresh. The refresh fetches the report's data, formats it, and shows HTML
 * as-is or other output as monospace text.
 */
using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Stats;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Stats;

public class StatsReportView : XTableLayoutView
{
  public StatsReportView()
  {
    _webView2 = new XWebView2("WebView2");
    SetCellView(0, 0, _webView2);

    // The refresh runs 100 ms after Start on the UI thread, since it writes to the web view, and
    // restarts the timer on each Start so several property changes in a row lead to one refresh.
    _delayedRefresh = new XLib.XDelayedTask(async () => await RefreshOutput(), 100, runOnUIThread: true, restartTimerOnStart: true);
  }

  public ReportConfig ReportConfig { get => Get<ReportConfig>(); set => Set(value); }
  public StatsReport Report { get => Get<StatsReport>(); set => Set(value); }
  public ReportFormat ReportFormat { get => Get<ReportFormat>(); set => Set(value); }

  protected override void OnPropertyChanged(string propertyName)
  {
    base.OnPropertyChanged(propertyName);
    if (propertyName == nameof(ReportConfig) || propertyName == nameof(Report) || propertyName == nameof(ReportFormat))
    {
      // With an input missing, the view is cleared at once, so old output does not stay visible
      // during the delay.
      if (ReportConfig == null || Report == null || ReportFormat == null) _webView2.Text = "";
      _delayedRefresh.Start();
    }
  }

  async Task RefreshOutput()
  {
    // The properties are read once into locals, so one refresh always uses a single set of inputs
    // even if they change during the awaits.
    var config = ReportConfig;
    var report = Report;
    var format = ReportFormat;

    _webView2.Text = ""; // Clear output

    if (config == null || report == null || format == null) return;

    if (report.GetData == null)
    {
      _webView2.ShowTextMonospace($"Not available: GetData for '{report.GetTitle(config)}'");
      return;
    }
    try
    {
      var data = await report.GetData(config);
      var output = await format.GetOutput(report, data);
      _webView2.Text =
        format.MimeType == "text/html" ?
        output :
        XWebView2.TextToHtmlMonospace(output);
    }
    catch (Exception ex)
    {
      // Failures in fetching or formatting are logged and shown in the view, so the error does not
      // escape the delayed task.
      XLib.XLog.Error(ex);
      _webView2.Text = $"Error creating report: {ex.Message}";
    }
  }

  XWebView2 _webView2;
  XLib.XDelayedTask _delayedRefresh;
}
