using System;

namespace XLib.Net
{
	/// <summary>
	/// Media (MIME) type names and the file extensions that go with them.
	/// </summary>
	public static class XMediaTypeNames
	{
		/// <summary>
		/// Returns the file extension, with its leading dot, for a media type such as "text/html"
		/// (parameters such as "; charset=UTF-8" are ignored), or an empty string for a type it does not know.
		/// </summary>
		public static string GetFileExtension(string mimeType)
		{
			var type = (mimeType ?? "").Split(';')[0].Trim().ToLowerInvariant();
			switch (type)
			{
				case "text/html": return ".html";
				case "text/csv": return ".csv";
				case "text/plain": return ".txt";
				case "application/pdf": return ".pdf";
				case "application/json": return ".json";
				case "application/xml":
				case "text/xml": return ".xml";
				default: return "";
			}
		}
	}
}
