/*
 * Writes a report's grid as delimited text, one line per grid row and one field per column. The
 * separator is chosen at construction, so one class serves both comma and tab output. GetOutput
 * passes the Separator field to GetCsvOutput, which builds the text on a thread-pool task.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Models
{
	/********************************************************************************************************************************/
	public class ReportFormatCommaSeparatedData : ReportFormat
	{
		public readonly char Separator = ',';

		public ReportFormatCommaSeparatedData(string formatName, char separator=',') : base(formatName)
        {
			Separator = separator;
        }

        /********************************************************************************************************************************/
        public override string MimeType	=> "text/csv";

		/********************************************************************************************************************************/
        public override async Task<string> GetOutput(StatsReport statsReport, ReportData data)
        {
            string output = await GetCsvOutput(data, Separator);
			return output;
        }

        /********************************************************************************************************************************/
        protected async Task<string> GetCsvOutput(ReportData data, char separator)
        {
			var csv = new StringBuilder();

            await Task.Run(() =>
            {
				for (int r=0; r<data.Grid.RowCount; r++)
				{
					for (int c=0; c<data.Grid.ColumnCount; c++)
					{
						if (c>0)
							csv.Append(separator);

						// Null cells become empty fields. Line breaks become spaces so each grid
						// row stays on one output line. "\r\n" is replaced first so it yields one
						// space, not two.
						string value = (data.Grid[r, c] ?? "").Replace("\r\n", " ").Replace("\n", " ");

						// A number whose text contains the separator, such as "1,234" with a comma
						// separator, is re-printed from its parsed value as "1234" so it needs no
						// quoting. Whether it parses depends on the current culture's number
						// format.
						if (value.Contains(separator) && double.TryParse(value, out double v))
							value = v.ToString();
						
						// The field is then escaped by XCsvFile for this separator.
						value = XCsvFile.ToCsvFieldString(value, separator);
						
						csv.Append(value);
					}

 					// Every row, the last included, ends with a bare '\n'.
 					csv.Append("\n");
				}
			});

			return csv.ToString();
        }
    }
}
