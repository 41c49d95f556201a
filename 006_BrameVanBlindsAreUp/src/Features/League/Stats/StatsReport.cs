/*
 * Bundles a report's title, description, file-name and data-building delegates, each taking a
 * ReportConfig.
 */
namespace BrameVan.BlindsAreUp.Features.League.Stats;

public class StatsReport
{
	public Func<ReportConfig, string> GetTitle = null!;

	public string Description = null!;

	public Func<ReportConfig, string> GetDefaultFilename = null!;

	public Func<ReportConfig, Task<ReportData>> GetData = null!;
}
