using System.Threading.Tasks;
using Android.Content;
using AndroidX.Core.Content;
using XLib.Services.Email;
using XLibAndroid.Native;

namespace XLibAndroid.Services.Email
{
	/// <summary>
	/// Opens the user's choice of mail app with the message filled in; the first attachment goes
	/// through the app's FileProvider.
	/// </summary>
	public class AndroidEmail : IEmail
	{
		public Task ComposeAsync(EmailMessage message)
		{
			Context context = AndroidPlatform.BaseActivity;
			Intent intent = new Intent(Intent.ActionSend);
			intent.SetType(message.BodyFormat == EmailBodyFormat.Html ? "text/html" : "text/plain");
			intent.PutExtra(Intent.ExtraEmail, message.To.ToArray());
			intent.PutExtra(Intent.ExtraSubject, message.Subject ?? "");
			intent.PutExtra(Intent.ExtraText, message.Body ?? "");
			if (message.Attachments.Count > 0)
			{
				intent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", new Java.IO.File(message.Attachments[0].FullPath)));
				intent.AddFlags(ActivityFlags.GrantReadUriPermission);
			}
			context.StartActivity(Intent.CreateChooser(intent, message.Subject));
			return Task.CompletedTask;
		}
	}
}
