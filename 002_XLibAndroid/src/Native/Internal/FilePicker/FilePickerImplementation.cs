using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using XLib;
using XLib.IO;

namespace XLibAndroid.Native.Internal.FilePicker
{
	/// <summary>
	/// Lets the user pick a document through the system's document picker. The activity hands the
	/// picker's answer back through OnActivityResult. Without a picker, or when cancelled, the
	/// result is null.
	/// </summary>
	public class FilePickerImplementation
	{
		public const int RequestCode = 0x5846;

		private static FilePickerImplementation _instance;

		private Context _context;

		private TaskCompletionSource<XFileData> _pending;

		private bool _pendingForSaving;

		private FilePickerImplementation(Context context)
		{
			_context = context;
		}

		public static FilePickerImplementation GetInstance(Context context)
		{
			if (_instance == null)
			{
				_instance = new FilePickerImplementation(context);
			}
			_instance._context = context;
			return _instance;
		}

		/// <summary>
		/// The filters are MIME types, such as "image/*".
		/// </summary>
		public Task<XFileData> PickFile(string[] allowedTypes)
		{
			Intent intent = new Intent(Intent.ActionOpenDocument);
			intent.AddCategory(Intent.CategoryOpenable);
			if (allowedTypes != null && allowedTypes.Length == 1)
			{
				intent.SetType(allowedTypes[0]);
			}
			else
			{
				intent.SetType("*/*");
				if (allowedTypes != null && allowedTypes.Length > 1)
				{
					intent.PutExtra(Intent.ExtraMimeTypes, allowedTypes);
				}
			}
			return StartPicker(intent, false);
		}

		public Task<XFileData> PickFileForSaving(string suggestedFileName, string mimeType)
		{
			Intent intent = new Intent(Intent.ActionCreateDocument);
			intent.AddCategory(Intent.CategoryOpenable);
			intent.SetType(mimeType ?? "*/*");
			intent.PutExtra(Intent.ExtraTitle, suggestedFileName);
			return StartPicker(intent, true);
		}

		private Task<XFileData> StartPicker(Intent intent, bool forSaving)
		{
			Activity activity = _context as Activity;
			if (!XLog.AssertNotNull(activity, "activity", "StartPicker"))
			{
				return Task.FromResult<XFileData>(null);
			}
			// A picker still open from an earlier call is answered as cancelled.
			_pending?.TrySetResult(null);
			_pending = new TaskCompletionSource<XFileData>();
			_pendingForSaving = forSaving;
			try
			{
				activity.StartActivityForResult(intent, RequestCode);
			}
			catch (ActivityNotFoundException ex)
			{
				XLog.Error(ex);
				_pending.TrySetResult(null);
			}
			return _pending.Task;
		}

		/// <summary>
		/// Answers the pending pick with the chosen document; returns false for another request.
		/// </summary>
		public bool OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != RequestCode || _pending == null)
			{
				return false;
			}
			TaskCompletionSource<XFileData> pending = _pending;
			_pending = null;
			if (resultCode != Result.Ok || data?.Data == null)
			{
				pending.TrySetResult(null);
				return true;
			}
			Android.Net.Uri uri = data.Data;
			ContentResolver resolver = _context.ContentResolver;
			string path = uri.ToString();
			string name = Path.GetFileName(path);
			bool forSaving = _pendingForSaving;
			pending.TrySetResult(new XFileData(path, name, forSaving, () => forSaving ? resolver.OpenOutputStream(uri) : resolver.OpenInputStream(uri)));
			return true;
		}
	}
}
