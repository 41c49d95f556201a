/*
 * Reads comma-separated text into lists of fields and writes such lists back out. Every loader
 * reads the whole text first and hands it to ParseCsvText, a single pass that tracks whether it is
 * inside quotes; FromLines then takes the first parsed line as headings when asked. Writing goes
 * field by field through ToCsvFieldString, which quotes a value only when it has to, and ends each
 * line with "\r\n". Heading lookups trim the stored heading and ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp
{
	/// <summary>
	/// A comma-separated file read into lines of fields, with an optional first line of headings.
	/// Quoted fields may hold separators, doubled quotes and line breaks.
	/// </summary>
	public class XCsvFile
	{
		private readonly List<string> Headings;
		public List<List<string>> Lines { get; private set; }

		public XCsvFile(List<string> headings, List<List<string>> lines)
		{
			// A null headings list, as when there is no heading line, becomes empty, so
			// GetHeadingIndex returns -1 instead of throwing.
			Headings = headings ?? new List<string>();
			Lines = lines ?? new List<List<string>>();
		}

		/// <summary>
		/// Index of the heading (case ignored), or -1 when there is none.
		/// </summary>
		public int GetHeadingIndex(string heading)
		{
			for (int i = 0; i < Headings.Count; i++)
			{
				// Only the stored heading is trimmed: a stored " Name " matches "name", but the
				// argument " name" does not match it.
				if (string.Compare(Headings[i]?.Trim(), heading, true) == 0)
					return i;
			}
			return -1;
		}

		public bool GetHeadingIndex(string heading, out int index, bool severeReportingErrorIfMissing = false)
		{
			index = GetHeadingIndex(heading);
			if (index >= 0)
				return true;
			// Logging is only done on request; the result is false either way.
			if (severeReportingErrorIfMissing)
				XLog.Error($"CSV heading '{heading}' is missing");
			return false;
		}

		//--

		public static XCsvFile Load(string filename, bool hasHeadings = true)
		{
			using (var reader = new StreamReader(filename, true))
			{
				return FromLines(ReadCsvLines(reader, ','), hasHeadings);
			}
		}

		public static async Task<XCsvFile> LoadAsync(string filename, bool hasHeadings = true)
		{
			using (var reader = new StreamReader(filename, true))
			{
				// Awaited inside the using block, so the reader is not disposed before the text
				// has been read.
				return await LoadAsync(reader, hasHeadings);
			}
		}

		public static async Task<XCsvFile> LoadAsync(TextReader reader, bool hasHeadings = true)
		{
			var text = await reader.ReadToEndAsync();
			return FromLines(ParseCsvText(text, ','), hasHeadings);
		}

		private static XCsvFile FromLines(List<List<string>> lines, bool hasHeadings)
		{
			List<string> headings = null;
			if (hasHeadings && lines.Count > 0)
			{
				// The heading line is removed, so Lines holds data lines only; empty text leaves
				// headings null.
				headings = lines[0];
				lines.RemoveAt(0);
			}
			return new XCsvFile(headings, lines);
		}

		public static async Task<List<List<string>>> ReadCsvLinesAsync(string pathAndFilename, char separator = ',')
		{
			using (var reader = new StreamReader(pathAndFilename, true))
			{
				return ParseCsvText(await reader.ReadToEndAsync(), separator);
			}
		}

		public static async Task<List<List<string>>> ReadCsvLinesAsync(XFileData fileData, char separator = ',')
		{
			using (var stream = fileData.GetStream())
			using (var reader = new StreamReader(stream, true))
			{
				return ParseCsvText(await reader.ReadToEndAsync(), separator);
			}
		}

		private static List<List<string>> ReadCsvLines(TextReader reader, char separator)
		{
			return ParseCsvText(reader.ReadToEnd(), separator);
		}

		/// <summary>
		/// Fields of one line; a line break inside quotes stays in the field.
		/// </summary>
		public static List<string> ParseCsvLine(string line, char separator = ',')
		{
			// Only the first parsed line is kept: "a,b\nc" gives ["a","b"].
			var lines = ParseCsvText(line ?? "", separator);
			return lines.Count > 0 ? lines[0] : new List<string>();
		}

		/// <summary>
		/// Splits text into lines of fields. "\r\n", "\n" and "\r" end a line outside quotes; a
		/// blank line gives an empty list.
		/// </summary>
		private static List<List<string>> ParseCsvText(string text, char separator = ',')
		{
			var lines = new List<List<string>>();
			var fields = new List<string>();
			var field = new StringBuilder();
			bool inQuotes = false;
			// Tells a blank line, which gives an empty list, from a line of one empty field such
			// as "" or ",".
			bool lineHasData = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inQuotes)
				{
					if (c == '"')
					{
						// A doubled quote inside quotes adds one quote. For example "b""c" gives
						// b"c.
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
						{
							// Characters after a closing quote, up to the next separator, still
							// join the same field.
							inQuotes = false;
						}
					}
					else
					{
						field.Append(c);
					}
				}
				else if (c == '"')
				{
					// A quote opens quoting even in mid-field: x"y" gives xy.
					inQuotes = true;
					lineHasData = true;
				}
				else if (c == separator)
				{
					fields.Add(field.ToString());
					field.Clear();
					// Marks the line as having data, so "a," ends as ["a",""] rather than ["a"].
					lineHasData = true;
				}
				else if (c == '\r' || c == '\n')
				{
					// "\r\n" counts as one line end, and a lone "\r" or "\n" ends a line as well.
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					// A blank line adds an empty list, but the line is still kept.
					if (lineHasData || field.Length > 0)
						fields.Add(field.ToString());
					lines.Add(fields);
					fields = new List<string>();
					field.Clear();
					lineHasData = false;
				}
				else
				{
					field.Append(c);
					lineHasData = true;
				}
			}

			// Adds a last line that has no line break after it; text ending in a break adds no
			// extra empty line.
			if (lineHasData || field.Length > 0)
			{
				fields.Add(field.ToString());
				lines.Add(fields);
			}
			return lines;
		}

		//--

		/// <summary>
		/// Quotes the value when it holds the separator, a quote, a line break or edge spaces, and
		/// doubles any quotes inside. Null gives an empty field.
		/// </summary>
		public static string ToCsvFieldString(string value, char separator = ',')
		{
			// Null and empty both write as an empty field.
			if (string.IsNullOrEmpty(value))
				return "";
			// For example, say "hi" becomes "say ""hi""", and " x" becomes " x" in quotes.
			bool needsQuotes = value.IndexOf(separator) >= 0 || value.IndexOf('"') >= 0 || value.IndexOf('\n') >= 0 || value.IndexOf('\r') >= 0
				|| char.IsWhiteSpace(value[0]) || char.IsWhiteSpace(value[value.Length - 1]);
			if (!needsQuotes)
				return value;
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		private static string ToCsvLine(IEnumerable<string> fields, char separator = ',')
		{
			var sb = new StringBuilder();
			bool first = true;
			foreach (var f in fields)
			{
				// A separator goes before every field but the first; an empty list writes an empty
				// line.
				if (!first) sb.Append(separator);
				first = false;
				sb.Append(ToCsvFieldString(f, separator));
			}
			return sb.ToString();
		}

		public static void WriteCsvFile(TextWriter writer, List<List<string>> lines, char separator = ',')
		{
			foreach (var line in lines)
				writer.Write(ToCsvLine(line, separator) + "\r\n");
		}

		public static async Task WriteCsvFileAsync(TextWriter writer, List<string> headings, List<List<string>> lines, char separator = ',')
		{
			// With null headings no heading line is written.
			if (headings != null)
				await writer.WriteAsync(ToCsvLine(headings, separator) + "\r\n");
			foreach (var line in lines)
				await writer.WriteAsync(ToCsvLine(line, separator) + "\r\n");
		}
	}
}
