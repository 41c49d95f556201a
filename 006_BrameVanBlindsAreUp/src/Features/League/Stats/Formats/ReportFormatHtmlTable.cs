/*
 * Renders the report grid as one bordered HTML table on a worker task. The first NumRowHeaders
 * rows become th cells and all others td cells. Each cell's space-separated class words from
 * CellStyles are turned into an inline style attribute, together with the report's
 * DefaultTextAlignment and the header background colour. A "fullwidth" cell spans every column and
 * ends its row.
 */
using System.Drawing;
using System.Net;

namespace BrameVan.BlindsAreUp.Features.League.Stats.Formats;

public class ReportFormatHtmlTable : ReportFormat
{
    public ReportFormatHtmlTable(string name) : base(name)
    {
    }

    public override string MimeType => "text/html";

    public override async Task<string> GetOutput(StatsReport report, ReportData data)
    {
        return await Task.Run(() =>
        {
            var html = new System.Text.StringBuilder();
            html.AppendLine("<style>");
            html.AppendLine("th, td { padding: 2px 8px; }");
            html.AppendLine("</style>");
            html.AppendLine("<html>");
            html.AppendLine("<head>");
            html.AppendLine("<meta name='viewport' content='width=device-width, initial-scale=1, user-scalable=yes'>");
            html.AppendLine("</head>");
            var pctFontSize = 100;
            var styles = "border-collapse:collapse";
            if (pctFontSize != 100)
            {
                styles += $";font-size:{pctFontSize}%";
            }
            html.AppendLine($"<table border='1' style='{styles}'>");

            for (int i = 0; i < data.Grid.RowCount; i++)
            {
                // Rows listed in HeaderRowNums after the leading header rows get the header
                // background but are still written as td cells.
                var isHeader = i < data.NumRowHeaders;
                var isSpecialHeader = !isHeader && data.HeaderRowNums.Contains(i);
                html.AppendLine("<tr>");

                for (int j = 0; j < data.Grid.ColumnCount; j++)
                {
                    var value = data.Grid[i, j];
                    var cellCss = data.CellStyles[i, j];
                    var cellCssStyle = "";
                    // Styles are worked out only for cells with visible text, so blank cells get
                    // no style attribute.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (!string.IsNullOrEmpty(cellCss))
                        {
                            // The padding lets Contains(" bold ") match whole words, for example
                            // "bold left" becomes " bold left ". It only happens here, so the
                            // later " fullwidth " check can only match a padded value from a cell
                            // with text.
                            cellCss = " " + cellCss + " ";
                        }
                        if (isHeader || isSpecialHeader || (cellCss != null && cellCss.Contains(" header ")))
                        {
                            cellCssStyle += $"background-color:{ColorTranslator.ToHtml(HeaderBackColor)};";
                        }
                        // Values containing a space, comma or hyphen, such as "Jan 5", are kept on
                        // one line.
                        if (value != null && value.IndexOfAny([' ', ',', '-']) != -1)
                        {
                            cellCssStyle += "white-space:nowrap;";
                        }
                        // DefaultTextAlignment is tested before the cell's own word in each
                        // branch. So a default of Start gives left alignment even when the cell
                        // asks for " right ".
                        if (data.DefaultTextAlignment == XLib.XAlignment.Start || (cellCss != null && cellCss.Contains(" left ")))
                        {
                            cellCssStyle += "text-align:left;";
                        }
                        else if (data.DefaultTextAlignment == XLib.XAlignment.Center || (cellCss != null && cellCss.Contains(" center ")))
                        {
                            cellCssStyle += "text-align:center;";
                        }
                        else if (data.DefaultTextAlignment == XLib.XAlignment.End || (cellCss != null && cellCss.Contains(" right ")))
                        {
                            cellCssStyle += "text-align:right;";
                        }
                        if (cellCss != null)
                        {
                            if (cellCss.Contains(" bold "))
                            {
                                cellCssStyle += "font-weight:bold;";
                            }
                            if (cellCss.Contains(" strikethrough "))
                            {
                                cellCssStyle += "text-decoration:line-through;";
                            }
                        }
                    }

                    html.Append(isHeader ? " <th" : " <td");
                    if (!string.IsNullOrEmpty(cellCssStyle))
                    {
                        html.Append(" style='");
                        html.Append(cellCssStyle);
                        html.Append('\'');
                    }
                    // The cell spans all columns, for example colspan="6" in a 6-column grid. The
                    // loop then breaks after it, so the remaining cells in that row are never
                    // written.
                    var fullWidth = false;
                    if (cellCss != null && cellCss.Contains(" fullwidth "))
                    {
                        fullWidth = true;
                        html.Append(" colspan=\"");
                        html.Append(data.Grid.ColumnCount);
                        html.Append('"');
                    }
                    html.Append('>');
                    if (value != null)
                    {
                        // Encoding runs before the newline swap, so the inserted <br> stays markup
                        // while the text itself is escaped.
                        var displayValue = WebUtility.HtmlEncode(value).Replace("\n", " <br> ");
                        html.Append(displayValue);
                    }
                    html.AppendLine(isHeader ? "</th>" : "</td>");
                    if (fullWidth)
                    {
                        break;
                    }
                }

                html.AppendLine("</tr>");
            }
            html.AppendLine("</table>");
            html.AppendLine("</html>");
            return html.ToString();
        });
    }
}
