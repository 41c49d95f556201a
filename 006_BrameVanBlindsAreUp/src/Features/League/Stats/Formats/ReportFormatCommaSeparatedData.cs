/*
 * Turns the report grid into delimited text, one line per row and cells joined by the separator.
 * The conversion runs on a worker task. Each cell is cleaned and then passed to
 * XCsvFile.ToCsvFieldString before being added.
 */
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Stats.Formats;

public class ReportFormatCommaSeparatedData : ReportFormat
{
    public readonly char Separator = ',';

    public ReportFormatCommaSeparatedData(string name, char separator = ',') : base(name)
    {
        this.Separator = separator;
    }

    public override string MimeType => "text/csv";

    public override async Task<string> GetOutput(StatsReport report, ReportData data)
    {
        return await GetCsvOutput(data, Separator);
    }

    protected async Task<string> GetCsvOutput(ReportData data, char separator)
    {
        return await Task.Run(() =>
        {
            var csv = new System.Text.StringBuilder();
            for (int i = 0; i < data.Grid.RowCount; i++)
            {
                for (int j = 0; j < data.Grid.ColumnCount; j++)
                {
                    if (j > 0)
                    {
                        csv.Append(separator);
                    }
                    var temp = data.Grid[i, j] ?? "";
                    // Line breaks become spaces so that each grid row stays on exactly one output
                    // line.
                    temp = temp.Replace("\r\n", " ").Replace("\n", " ");
                    // A value like "1,234" holds the separator but parses as a number, so it is
                    // rewritten in the number's default text form, for example "1234" under a
                    // culture that groups digits with commas.
                    if (temp.Contains(separator) && double.TryParse(temp, out var number))
                    {
                        temp = number.ToString();
                    }
                    temp = XCsvFile.ToCsvFieldString(temp, separator);
                    csv.Append(temp);
                }
                csv.Append("\n");
            }
            return csv.ToString();
        });
    }
}
