// Stand-in for the AndroidX libraries 001-004 call: the back-press dispatcher of
// ComponentActivity, AppCompatActivity, and the permission/file-provider helpers (every
// permission is granted on this device).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Activity
{
	public abstract class OnBackPressedCallback : Java.Lang.Object
	{
		internal OnBackPressedDispatcher Dispatcher;

		protected OnBackPressedCallback(bool enabled) => Enabled = enabled;

		public bool Enabled { get; set; }

		public abstract void HandleOnBackPressed();

		public void Remove() => Dispatcher?.Remove(this);
	}

	/// <summary>
	/// Back goes to the newest enabled callback; with none, the fallback (finishing) runs.
	/// </summary>
	public class OnBackPressedDispatcher : Java.Lang.Object
	{
		private readonly List<OnBackPressedCallback> _callbacks = new List<OnBackPressedCallback>();
		private readonly Action _fallback;

		public OnBackPressedDispatcher(Action fallbackOnBackPressed) => _fallback = fallbackOnBackPressed;

		public void AddCallback(OnBackPressedCallback onBackPressedCallback)
		{
			onBackPressedCallback.Dispatcher = this;
			_callbacks.Add(onBackPressedCallback);
		}

		internal void Remove(OnBackPressedCallback callback) => _callbacks.Remove(callback);

		public bool HasEnabledCallbacks() => _callbacks.Any(c => c.Enabled);

		public void OnBackPressed()
		{
			var callback = _callbacks.LastOrDefault(c => c.Enabled);
			if (callback != null)
				callback.HandleOnBackPressed();
			else
				_fallback?.Invoke();
		}
	}

	public class ComponentActivity : Android.App.Activity
	{
		public ComponentActivity()
		{
			OnBackPressedDispatcher = new OnBackPressedDispatcher(Finish);
		}

		public OnBackPressedDispatcher OnBackPressedDispatcher { get; }

		public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();
	}
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Activity.ComponentActivity
	{
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>
		/// Every permission is granted; the activity hears the result from the UI thread's queue.
		/// </summary>
		public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			var results = permissions.Select(p => Permission.Granted).ToArray();
			activity.RunOnUiThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
	}

	/// <summary>
	/// Shares any file as a "root-path" provider does: the URI holds the file's whole path, which
	/// the ContentResolver opens.
	/// </summary>
	public static class FileProvider
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
	}
}
