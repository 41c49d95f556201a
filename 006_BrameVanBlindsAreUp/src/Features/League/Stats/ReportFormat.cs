/*
 * Abstract base for report writers, with four shared instances that each turn ReportData into
 * string output with its own MIME type. Static field initializers run before the static
 * constructor, so all four instances exist when AllFormats is filled in display order.
 */
using System.Drawing;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Stats.Formats;

namespace BrameVan.BlindsAreUp.Features.League.Stats;

public abstract class ReportFormat
{

	public static readonly ReportFormat WebPage = new Formats.ReportFormatWebPage("Page View");

	public static readonly ReportFormat HtmlTable = new Formats.ReportFormatHtmlTable("HTML Table");

	public static readonly ReportFormat CommaSeparatedData = new Formats.ReportFormatCommaSeparatedData("CSV", ',');

	public static readonly ReportFormat TabSeparatedData = new Formats.ReportFormatCommaSeparatedData("Tab Data", '\t');

	public static readonly List<ReportFormat> AllFormats = new List<ReportFormat>();

	public static Color HeaderBackColor = Color.FromArgb(0xEE, 0xEC, 0xE1);

	public readonly string FormatName;

	public abstract string MimeType
	{
		get;
	}

	static ReportFormat()
	{
		AllFormats.Add(WebPage);
		AllFormats.Add(HtmlTable);
		AllFormats.Add(CommaSeparatedData);
		AllFormats.Add(TabSeparatedData);
	}

	/// <summary>
	/// Matches FormatName exactly; an unknown name yields defaultReportFormat, which is null unless
	/// one is given.
	/// </summary>
	public static ReportFormat FromName(string formatName, ReportFormat defaultReportFormat = null!)
	{
		return AllFormats.FirstOrDefault(f=>f.FormatName == formatName) ?? defaultReportFormat;
	}

	public ReportFormat(string formatName)
	{
		FormatName = formatName;
	}

	public abstract Task<string> GetOutput(StatsReport config, ReportData report);
}
