// Stand-in for the system's own activities that answer an app's intents: the document picker
// (CREATE_DOCUMENT, OPEN_DOCUMENT) over a "Documents" folder under
// Android.App.Application.DataDirectory, where a user puts a file to import and finds one exported,
// and the share sheet (CHOOSER with SEND), whose mail app writes the message it receives, with its
// attachment, to a file in that folder and to the log.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Content;

namespace Android.App
{
	internal static class SystemActivities
	{
		private static string Documents => Directory.CreateDirectory(Path.Combine(Application.DataDirectory, "Documents")).FullName;

		public static bool Answers(Intent intent) =>
			intent != null && intent.ComponentType == null &&
			(intent.Action is Intent.ActionCreateDocument or Intent.ActionOpenDocument ||
			 intent.Action == Intent.ActionChooser && intent.ChooserTarget?.Action == Intent.ActionSend);

		/// <summary>
		/// Does what the user would do in the activity and returns its result: the chosen
		/// document's URI, or null when cancelled (the share sheet sets no result).
		/// </summary>
		public static Intent Run(Intent intent)
		{
			string file;
			switch (intent.Action)
			{
				case Intent.ActionCreateDocument:
					file = Path.Combine(Documents, intent.GetStringExtra(Intent.ExtraTitle) ?? "Untitled");
					File.Create(file).Dispose();
					break;
				case Intent.ActionChooser:
					Mail(intent.ChooserTarget);
					return null;
				default:
					// The newest document whose type fits the intent's type or its MIME_TYPES extra.
					string[] types = intent.MultiExtras.TryGetValue(Intent.ExtraMimeTypes, out var extra) ? extra : new[] { intent.Type ?? "*/*" };
					file = new DirectoryInfo(Documents).GetFiles().Where(f => types.Any(t => Fits(MimeType(f.Name), t)))
						.OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
					if (file == null)
						return null;
					break;
			}
			return new Intent(null, Android.Net.Uri.Parse("file://" + file));
		}

		private static string MimeType(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
		{
			".csv" => "text/csv",
			".txt" => "text/plain",
			".html" or ".htm" => "text/html",
			".pdf" => "application/pdf",
			".png" => "image/png",
			".jpg" or ".jpeg" => "image/jpeg",
			".mp3" => "audio/mpeg",
			".wav" => "audio/x-wav",
			_ => "application/octet-stream",
		};

		private static bool Fits(string mimeType, string pattern) =>
			pattern == "*/*" || pattern == mimeType || pattern.EndsWith("/*") && mimeType.StartsWith(pattern.Substring(0, pattern.Length - 1));

		/// <summary>
		/// The mail app the user picks in the share sheet: it writes the message it was given.
		/// </summary>
		private static void Mail(Intent send)
		{
			var message = new StringBuilder()
				.AppendLine("To: " + string.Join(", ", send.MultiExtras.TryGetValue(Intent.ExtraEmail, out var to) ? to : new string[0]))
				.AppendLine("Subject: " + send.GetStringExtra(Intent.ExtraSubject))
				.AppendLine()
				.AppendLine(send.GetStringExtra(Intent.ExtraText));
			string stream = send.GetStringExtra(Intent.ExtraStream);
			if (stream != null)
			{
				using var reader = new StreamReader(new ContentResolver().OpenInputStream(Android.Net.Uri.Parse(stream)));
				message.AppendLine("Attachment: " + Path.GetFileName(stream)).AppendLine(reader.ReadToEnd());
			}
			string file = Path.Combine(Documents, $"Mail {DateTime.Now:yyyy-MM-dd HHmmss.fff}.txt");
			File.WriteAllText(file, message.ToString());
			Android.Util.Log.Info("Mail", "Written to " + file + ":\n" + message);
		}
	}
}
