/*
 * Builds a standalone HTML5 page on a worker task by filling placeholders in a fixed template. The
 * title comes from the report. The CSS, the body of grid divs and a small script come from the
 * helpers below. The body uses a CSS grid inside a scrolling container instead of a table: header
 * rows stick to the top and the first NumColumnHeaders columns stick to the left. The script keeps
 * the container as tall as the visible window.
 */
using System.Drawing;
using System.Net;

namespace BrameVan.BlindsAreUp.Features.League.Stats.Formats;

public class ReportFormatWebPage : ReportFormat
{
    public ReportFormatWebPage(string name) : base(name)
    {
    }

    public override string MimeType => "text/html";

    public override async Task<string> GetOutput(StatsReport report, ReportData data)
    {
        return await Task.Run(() =>
        {
            var html = "<!DOCTYPE html>\r\n<html lang=\"en\">\r\n<head>\r\n<meta charset=\"UTF-8\">\r\n<meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=yes'>\r\n<title>[TITLE]</title>\r\n<style>\r\n[CSS]\r\n</style>\r\n</head>\r\n<body>\r\n[BODY]\r\n</body>\r\n</html>\r\n<script>\r\n[SCRIPT]\r\n</script>\r\n";
            // Each Replace runs over the whole page built so far, in the order title, CSS, body,
            // script.
            html = html.Replace("[TITLE]", report.GetTitle(data.Config));
            html = html.Replace("[CSS]", GetCss(data));
            html = html.Replace("[BODY]", GetBody(data));
            html = html.Replace("[SCRIPT]", GetScript(data));
            return html;
        });
    }

    private string GetCss(ReportData data)
    {
        var css = new System.Text.StringBuilder();
        css.AppendLine("\r\n:root { --doc-height: 100%; }\r\nhtml, body { padding: 0; margin: 0; }\r\n.grid-scroller { overflow: scroll; height: var(--doc-height); }\r\n");
        css.Append(".grid {");
        css.Append(" display: grid;");
        // The cells are placed left to right and wrap every ColumnCount cells, each column as wide
        // as its widest content.
        css.Append(" grid-template-columns: repeat( " + data.Grid.ColumnCount + ", max-content ); width: max-content;");
        css.AppendLine(" }");
        css.AppendLine(@".grid-entry, .grid-header { padding: 2px 8px; background-color: white; border-right: 1px solid gray; border-bottom: 1px solid gray; display: grid; align-items: center; }");
        var headerBackColor = ColorTranslator.ToHtml(HeaderBackColor);
        css.AppendLine(@".grid-header { background-color: " + headerBackColor + "; position: sticky; top: 0; z-index: 1; }");
        // Cells that are both header and fixed-left sit above the cells that stick in only one
        // direction, so the top-left corner stays covered while scrolling both ways.
        css.AppendLine(@".grid-header.fixed-left { z-index: 2; }");
        css.AppendLine(@".fixed-left { position: sticky; left: 0; }");
        css.AppendLine(@".fullwidth { grid-column-start: 1; grid-column-end: " + (data.Grid.ColumnCount + 1) + "; }");
        // These default alignment rules use a single class. The two-class .left/.center/.right
        // rules below are more specific and override them for individual cells.
        if (data.DefaultTextAlignment == XLib.XAlignment.Start)
        {
            css.AppendLine(@".grid-entry, .grid-header { text-align: left; }");
        }
        else if (data.DefaultTextAlignment == XLib.XAlignment.Center)
        {
            css.AppendLine(@".grid-entry, .grid-header { text-align: center; }");
        }
        else if (data.DefaultTextAlignment == XLib.XAlignment.End)
        {
            css.AppendLine(@".grid-entry, .grid-header { text-align: right; }");
        }
        css.AppendLine(@".grid-entry.bold, .grid-header.bold { font-weight: bold; }");
        css.AppendLine(@".grid-entry.strikethrough, .grid-header.strikethrough { text-decoration: line-through; }");
        css.AppendLine(@".grid-entry.left, .grid-header.left { text-align: left; }");
        css.AppendLine(@".grid-entry.center, .grid-header.center { text-align: center; }");
        css.AppendLine(@".grid-entry.right, .grid-header.right { text-align: right; }");
        // Special header rows remain grid-entry cells, so they get the header colour here but do
        // not stick to the top.
        css.AppendLine(@".grid-entry.header { background-color: " + headerBackColor + "; }");
        return css.ToString();
    }

    private string GetScript(ReportData data)
    {
        // Sets --doc-height to the window's inner height in pixels on load and again on every
        // resize. The .grid-scroller height then follows the visible area.
        var script = "\r\nconst documentHeight = () => {\r\nconst doc = document.documentElement;\r\ndoc.style.setProperty(\"--doc-height\", window.innerHeight + \"px\");\r\n};\r\nwindow.addEventListener(\"resize\", documentHeight);\r\ndocumentHeight();\r\n";
        return script;
    }

    private string GetBody(ReportData data)
    {
        var body = new System.Text.StringBuilder();
        body.AppendLine(@"<div class=""grid-scroller"" id=""grid"">");
        body.AppendLine(@"<div class=""grid"">");
        for (int i = 0; i < data.Grid.RowCount; i++)
        {
            // Rows below NumRowHeaders use grid-entry. Rows listed in HeaderRowNums only gain the
            // "header" class.
            var isHeader = i < data.NumRowHeaders;
            var isSpecialHeader = !isHeader && data.HeaderRowNums.Contains(i);

            for (int j = 0; j < data.Grid.ColumnCount; j++)
            {
                var isFixedCol = j < data.NumColumnHeaders;
                var css = isHeader ? "grid-header" : "grid-entry";
                if (isFixedCol)
                {
                    css += " fixed-left";
                }
                // A null style plus " header" yields " header", since string concatenation treats
                // null as empty.
                var cssStyle = data.CellStyles[i, j];
                if (isSpecialHeader)
                {
                    cssStyle += " header";
                }
                if (!string.IsNullOrEmpty(cssStyle))
                {
                    css += " " + cssStyle;
                    // The padded copy is used only for the whole-word fullwidth test below. The
                    // unpadded words are already part of the class attribute.
                    cssStyle = " " + cssStyle + " ";
                }

                body.Append(@"<div class=""");
                body.Append(css);
                body.Append(@""">");
                // A null value still produces an empty div, which keeps its slot so the following
                // cells land in the right columns.
                var value = data.Grid[i, j] ?? "";
                var displayValue = WebUtility.HtmlEncode(value).Replace("\n", @"</br>");
                body.Append(displayValue);
                body.AppendLine("</div>");

                // A fullwidth cell fills its grid row, so the rest of that row's cells are
                // skipped. If they were written, they would flow onto a new row.
                if (cssStyle != null && cssStyle.Contains(" fullwidth "))
                {
                    break;
                }
            }
        }
        body.AppendLine("</div>");
        body.AppendLine("</div>");
        return body.ToString();
    }
}
