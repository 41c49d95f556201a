/*
 * Defines the output formats a stats report can be rendered in, plus a registry for finding one by
 * its display name. Four shared instances are created once, and the static constructor adds them
 * to AllFormats in a fixed order that FromName then searches. Each format supplies a MIME type and
 * turns a report's ReportData into a string asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using XLib.Views;
using XLib.IO;
using XLib;
using HTMLAgilityPack;
using XLib.Cms.Website;
using XLib.Settings;
using Oakplay;
using XLib.Services;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;

namespace BrameVan.BlindsAreUp.Features.League.Models
{
	/********************************************************************************************************************************/
	public abstract class ReportFormat
	{
		/// <summary>
		/// Static field initializers run before the static constructor body, so these instances
		/// already exist when they are added to AllFormats. CSV and Tab Data share one class and
		/// differ only in separator, so both report the same MIME type.
		/// </summary>
		public static readonly ReportFormat WebPage = new ReportFormatWebPage("Page View");
		public static readonly ReportFormat HtmlTable = new ReportFormatHtmlTable("HTML Table");
		public static readonly ReportFormat CommaSeparatedData = new ReportFormatCommaSeparatedData("CSV", ',');
		public static readonly ReportFormat TabSeparatedData = new ReportFormatCommaSeparatedData("Tab Data", '\t');

		public static readonly List<ReportFormat> AllFormats = new();

		/// <summary>
		/// Shared, writable shading colour; the PDF generator reads it for heading cells, so
		/// changing it changes those cells too.
		/// </summary>
		public static Color HeaderBackColor = Color.FromArgb(238, 236, 225);

		public readonly string FormatName;
		
		/********************************************************************************************************************************/
		static ReportFormat()
		{
			AllFormats.Add(WebPage);
			AllFormats.Add(HtmlTable);
			AllFormats.Add(CommaSeparatedData);
			AllFormats.Add(TabSeparatedData);
		}

		/********************************************************************************************************************************/
		public static ReportFormat FromName(string formatName, ReportFormat defaultFormat=null)
		{
			// The match is exact and case-sensitive on FormatName. An unknown or null name returns
			// defaultFormat, which is null unless the caller passes one.
			ReportFormat format = AllFormats.FirstOrDefault((f) => f.FormatName==formatName);
			return format ?? defaultFormat;
		}

		/********************************************************************************************************************************/
		public ReportFormat(string formatName)
		{
			this.FormatName = formatName;
		}

		/********************************************************************************************************************************/
		public abstract string MimeType { get; }
		public abstract Task<string> GetOutput(StatsReport statsReport, ReportData data);
	}
}
