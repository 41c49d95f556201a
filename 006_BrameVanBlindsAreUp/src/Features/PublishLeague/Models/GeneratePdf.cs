/*
 * Builds a PDF of a season's league standings and writes it to disk. Generate runs everything on a
 * thread-pool task: it sets up a text-measuring context, builds a MigraDoc document with the
 * title, the standings table and the league and season data files as attachments, then renders and
 * saves it. The steps share state through the fields, which Generate fills first and clears
 * afterwards, so they work only when called from inside it in this order. Failures are logged and
 * their message returned; a null result means the PDF was saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.DocumentObjectModel.Visitors;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;

using XLib;
using XLib.IO;
using XLibPdfSharp;
using XLib.Services;
using XPokerRef;
using System.Drawing;
using XLib.Settings;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.Models
{
	/********************************************************************************************************************************/
	public class GeneratePdf : GenerateBase
	{
		private PublishSeasonData _publishSeasonData = null;
		
		/// <summary>
		/// A measuring context, used only to measure text widths when sizing columns.
		/// </summary>
		private XGraphics _graphics;
		private XFont _xfontNormal;
		private XFont _xfontBold;
		
		private MigraDoc.DocumentObjectModel.Document _document = null;
		private MigraDoc.DocumentObjectModel.Section _section = null;
		
		/************************************************************************************************************************/
		public GeneratePdf()
		{
		}

		/************************************************************************************************************************/
		public override async Task<string> Generate(PublishSeasonData publishSeasonData, string saveTo=null)
		{
			// Stays null unless an exception is caught, so the caller can treat null as success.
			string error = null;
			_publishSeasonData = publishSeasonData;
			await Task.Run(async () =>
			{
				try
				{
					DateTime started = DateTime.Now;

					await XPdfSharp.InitAsync();

					_graphics = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

					_document = new MigraDoc.DocumentObjectModel.Document();
					_document.Styles["Normal"].Font.Name = "Arial";

					// The styles used when "RenderMigraDocDocument" is called have not been loaded yet.
					// For that reason we need to do it here to prevent an exception.
					_section = _document.AddSection();
					// SetUpStyles must run before the headings are added, because it sets the
					// Heading1 and Heading2 styles they use. It also creates the fonts that column
					// sizing needs later.
					SetUpStyles();
					AddLeagueSeasonTitle();
					// Awaited so the table, column widths included, is complete before rendering.
					await AddLeagueTable();
					
					// Attachments must be added before RenderDocument runs, because the renderer
					// writes only what the document holds at that point.
					await EmbedLeagueAndSeasonFiles();

					var renderer = new PdfDocumentRenderer();
					renderer.PdfDocument = new PdfDocument();
					renderer.PdfDocument.PageLayout = PdfPageLayout.SinglePage;
					renderer.PdfDocument.ViewerPreferences.FitWindow = true;
					renderer.PdfDocument.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
					renderer.Document = _document;
					renderer.RenderDocument();               // Layout and render document to PDF.
					// An explicit saveTo overrides the season's configured destination path.
					using (var stream = XPlatform.FileSystem.OpenForWriting(saveTo ?? _publishSeasonData.DestinationFilePath))
						renderer.PdfDocument.Save(stream);

					// Only an explicit saveTo triggers the media browser update.
					if (saveTo!=null)
						XPlatform.FileSystem.UpdateMediaBrowser(saveTo);

					// The run's start time is recorded only after a successful save.
					_lastGenerated = started;
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
					error = ex.Message;
				}
				finally
				{
					// Cleared whether or not generation succeeded, so no document or season data
					// is kept between runs.
					_publishSeasonData = null;
					_document = null;
				}
			});
			
			return error;
		}

		/************************************************************************************************************************/
		private void SetUpStyles()
		{
			MigraDoc.DocumentObjectModel.Style style = _document.Styles["Normal"];
			
			// Fonts take the Normal style's size. It is read before the heading styles below are
			// changed, so measured widths match table text.
			_xfontNormal = new XFont("Arial", style.Font.Size.Point);
			_xfontBold = new XFont("Arial Bold", style.Font.Size.Point);

			style = _document.Styles["Heading1"];
			style.Font.Size = 16;
			style.Font.Bold = true;
			style.ParagraphFormat.SpaceAfter = 6;

			style = _document.Styles["Heading2"];
			style.Font.Size = 16;
			style.Font.Bold = true;
			style.ParagraphFormat.SpaceAfter = 20;
		}

		/************************************************************************************************************************/
		void AddLeagueSeasonTitle()
		{
			var p1 = _section.AddParagraph(_publishSeasonData.ParentSeason.ParentLeague.LeagueName, "Heading1");
			p1.Format.Alignment = ParagraphAlignment.Center;

			var p2 = _section.AddParagraph(_publishSeasonData.ParentSeason.SeasonName, "Heading2");
			p2.Format.Alignment = ParagraphAlignment.Center;
		}

		/************************************************************************************************************************/
		async Task AddLeagueTable()
		{
			int numGames = _publishSeasonData.ParentSeason.Games.Count;

			var p1 = _section.AddParagraph($"League standings after {numGames} game{(numGames==1 ? "" : "s")}");
			p1.Format.Alignment = ParagraphAlignment.Center;

			_section.AddParagraph("");
						
			var table = _section.AddTable();
			table.Rows.Alignment = RowAlignment.Center;
			table.Borders.Width = 0.5;

			var reportConfig = new ReportConfig(_publishSeasonData.ParentSeason);
			ReportData reportData = await StatsReportsForSeason.Standings.GetData(reportConfig);

			for (int c = 0; c < reportData.Grid.ColumnCount; c++)
			{
				table.AddColumn();
			}

			for (int rowNum = 0; rowNum < reportData.Grid.RowCount; rowNum++)
			{
				// The first NumRowHeaders rows are headings, and HeaderRowNums marks further
				// heading rows. Either kind, or a cell whose style holds "header", is shaded and
				// bold.
				bool isRowHeading = rowNum < reportData.NumRowHeaders;
				bool isColHeading = !isRowHeading && reportData.HeaderRowNums.Contains(rowNum);

				var row = table.AddRow();
				row.TopPadding = 6;
				row.BottomPadding = 6;
								
				for (int c = 0; c < reportData.Grid.ColumnCount; c++)
				{
					// Padding with spaces lets the Contains tests match whole style words. For
					// example, "header bold" becomes " header bold ", which matches " bold ",
					// while a word such as "bolder" would not match.
					string cellstyle = reportData.CellStyles[rowNum, c];
					if (!string.IsNullOrEmpty(cellstyle))
						cellstyle = ' ' + cellstyle + ' ';

					var cell = row.Cells[c];
					cell.VerticalAlignment = VerticalAlignment.Center;
					
					TextFormat tf = TextFormat.NotBold;

					if (isRowHeading || isColHeading || (cellstyle!=null && cellstyle.Contains(" header ")))
					{
						cell.Shading.Color = new MigraDoc.DocumentObjectModel.Color((uint)ReportFormat.HeaderBackColor.ToArgb());
						tf = TextFormat.Bold;
					}					

					string text = reportData.Grid[rowNum, c];
					// Blank cells get no paragraph, so they stay empty while keeping their
					// shading.
					if (!string.IsNullOrWhiteSpace(text))
					{
						var paragraph = cell.AddParagraph();

						// The report's default alignment is tested before the cell's own style, so
						// a cell style takes effect only when an earlier test fails. With default
						// Centre, a " right " cell still centres; with default Right, a " center "
						// cell centres. If nothing matches, MigraDoc's default alignment stays.
						if (reportData.DefaultTextAlignment==XAlignment.Left || (cellstyle!=null && cellstyle.Contains(" left ")))			paragraph.Format.Alignment = ParagraphAlignment.Left;
						else if (reportData.DefaultTextAlignment==XAlignment.Centre || (cellstyle!=null && cellstyle.Contains(" center "))) paragraph.Format.Alignment = ParagraphAlignment.Center;
						else if (reportData.DefaultTextAlignment==XAlignment.Right || (cellstyle!=null && cellstyle.Contains(" right ")))	paragraph.Format.Alignment = ParagraphAlignment.Right;
						
						if (cellstyle!=null)
						{
							if (cellstyle.Contains(" bold "))		tf = TextFormat.Bold;
						}

						paragraph.AddFormattedText(text, tf);
					}
				}
			}

			// Sizing comes after all rows exist, because each column's width depends on every cell
			// in it.
			SizeColumnsToContent(table);
		}

		/************************************************************************************************************************/
		void SizeColumnsToContent(Table table, int textMargin=6)
		{
			foreach (Column column in table.Columns)
				SizeColumnToContent(table, column, textMargin);
		}
		
		/************************************************************************************************************************/
		void SizeColumnToContent(Table table, Column column, int textMargin=6)
		{
			double maxWidth = 0.0;
			var colIndex = column.Index;

			foreach (Row row in table.Rows)
			{
				Cell cell = row.Cells[colIndex];
				if (cell!=null)
				{
					var text = cell.GetText();
					// Every cell is measured in the bold font, so a column fits its text whether
					// or not the cell is bold.
					var size = MeasureTextWidth(text, _xfontBold);
					maxWidth = Math.Max(maxWidth, size.Width);
				}
			}
			
			// Width is the widest text plus a margin on each side. A widest text of 80 points with
			// the default margin of 6 gives 92.
			column.Width = maxWidth + (textMargin*2);
		}

		/************************************************************************************************************************/
		XSize MeasureTextWidth(string text, XFont font)
		{
			if (string.IsNullOrEmpty(text))		return XSize.Empty;
			// Single-line text is measured directly. Multi-line text takes its widest line as the
			// width and the sum of line heights as the height.
			if (!text.Contains('\n'))			return _graphics.MeasureString(text, font);

			var lines = text.Split('\n');
			double totalWidth = 0;
			double totalHeight = 0;

			foreach (var line in lines)
			{
				var size = _graphics.MeasureString(line, font);
				totalWidth = Math.Max(totalWidth, size.Width);	//find the widest line in the multi-line string
				totalHeight += size.Height;						// total height of all lines
			}
			
			return new XSize(totalWidth, totalHeight);
		}

		/************************************************************************************************************************/
		async Task EmbedLeagueAndSeasonFiles()
		{
			// Waits for any pending league save, so the files attached below match the saved data.
			await _publishSeasonData.ParentSeason.ParentLeague.LeagueManager.WaitForSaveToFinishAsync();

			string leagueFilePath = LeagueFileOps.MakeLeagueFilename(_publishSeasonData.ParentSeason.ParentLeague.LeagueId);
			string seasonFilePath = LeagueFileOps.MakeSeasonFilename(_publishSeasonData.ParentSeason.ParentLeague.LeagueId, _publishSeasonData.ParentSeason.SeasonId);

			// If either file is missing, neither is attached and generation still succeeds.
			if (File.Exists(leagueFilePath) && File.Exists(seasonFilePath))
			{
				_document.EmbeddedFiles.Add("LeagueCsv", leagueFilePath);
				_document.EmbeddedFiles.Add("SeasonCsv", seasonFilePath);
			}
		}
	}	
}
