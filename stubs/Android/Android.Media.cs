// Stand-in for Android.Media, Android.Database and Android.Hardware.Display of Mono.Android: a
// device with no audio output (playback ends at once, focus is always granted, no system
// sounds) and no second display.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Media
{
	/// <summary>
	/// RingtoneManager's Cursor is an empty ListCursor. MediaPlayer.PrepareAsync posts OnPrepared
	/// to a Handler on the main Looper when one exists, and otherwise calls it at once.
	/// </summary>
	public enum AudioFocus
	{
		Gain = 1,
		GainTransient = 2,
		GainTransientMayDuck = 3,
		Loss = -1,
	}

	public enum AudioFocusRequest
	{
		Failed = 0,
		Granted = 1,
	}

	public enum Stream
	{
		Music = 3,
	}

	public enum AudioUsageKind
	{
		Media = 1,
	}

	public enum AudioContentType
	{
		Speech = 1,
	}

	public enum RingtoneType
	{
		Ringtone = 1,
		Notification = 2,
		Alarm = 4,
	}

	public class AudioAttributes : Java.Lang.Object
	{
		public AudioUsageKind Usage { get; private set; }
		public AudioContentType ContentType { get; private set; }

		public class Builder
		{
			private readonly AudioAttributes _a = new AudioAttributes();

			public Builder SetUsage(AudioUsageKind usage) { _a.Usage = usage; return this; }
			public Builder SetContentType(AudioContentType contentType) { _a.ContentType = contentType; return this; }
			public AudioAttributes Build() => _a;
		}
	}

	public class AudioFocusRequestClass : Java.Lang.Object
	{
		public AudioFocus FocusGain { get; private set; }
		public AudioAttributes AudioAttributes { get; private set; }

		public class Builder
		{
			private readonly AudioFocusRequestClass _r = new AudioFocusRequestClass();

			public Builder(AudioFocus focusGain) => _r.FocusGain = focusGain;

			public Builder SetAudioAttributes(AudioAttributes attributes) { _r.AudioAttributes = attributes; return this; }
			public AudioFocusRequestClass Build() => _r;
		}
	}

	public class AudioManager : Java.Lang.Object
	{
		public interface IOnAudioFocusChangeListener
		{
			void OnAudioFocusChange(AudioFocus focusChange);
		}

		public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest) => AudioFocusRequest.Granted;

		public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint) => AudioFocusRequest.Granted;

		public AudioFocusRequest AbandonAudioFocusRequest(AudioFocusRequestClass focusRequest) => AudioFocusRequest.Granted;

		public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l) => AudioFocusRequest.Granted;
	}

	/// <summary>
	/// Prepares at once (the listener is told from the UI thread's queue) and has nothing to play,
	/// so it is never playing.
	/// </summary>
	public class MediaPlayer : Java.Lang.Object
	{
		public interface IOnPreparedListener
		{
			void OnPrepared(MediaPlayer mp);
		}

		private IOnPreparedListener _onPrepared;

		public bool IsPlaying => false;

		public Java.IO.FileDescriptor DataSource { get; private set; }

		/// <summary>
		/// Offset and length are dropped, and only the descriptor is kept.
		/// </summary>
		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => DataSource = fd;

		public void SetOnPreparedListener(IOnPreparedListener listener) => _onPrepared = listener;

		public void PrepareAsync()
		{
			var looper = Android.OS.Looper.MainLooper;
			if (looper != null)
				new Android.OS.Handler(looper).Post(() => _onPrepared?.OnPrepared(this));
			else
				_onPrepared?.OnPrepared(this);
		}

		public void Start() { }
		public void Stop() { }
		public void Reset() { }
		public void Release() { }
	}

	public class Ringtone : Java.Lang.Object
	{
		public bool IsPlaying => false;

		public void Play() { }

		public void Stop() { }
	}

	/// <summary>
	/// The device has no system sounds: every list is empty.
	/// </summary>
	public class RingtoneManager : Java.Lang.Object
	{
		public RingtoneManager(Context context) { }

		public RingtoneType Type { get; private set; }

		public void SetType(RingtoneType type) => Type = type;

		public Android.Database.ICursor Cursor => new Android.Database.ListCursor(new List<string[]>());

		public static Ringtone GetRingtone(Context context, Android.Net.Uri ringtoneUri) => new Ringtone();
	}

	public static class MediaScannerConnection
	{
		public interface IOnScanCompletedListener
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}

		public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
		{
			// Each callback comes at once on the calling thread with a file URI built from the
			// path, unlike Android, which scans the file first and reports a content URI.
			foreach (var path in paths ?? new string[0])
				callback?.OnScanCompleted(path, Android.Net.Uri.Parse("file://" + path));
		}
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		bool MoveToNext();
		string GetString(int columnIndex);
	}

	public class ListCursor : Java.Lang.Object, ICursor
	{
		private readonly IList<string[]> _rows;
		private int _position = -1;

		public ListCursor(IList<string[]> rows) => _rows = rows;

		public int Count => _rows.Count;

		public bool MoveToNext() => ++_position < _rows.Count;

		public string GetString(int columnIndex) => _rows[_position][columnIndex];
	}
}

namespace Android.Hardware.Display
{
	/// <summary>
	/// Only the device's own screen: there are no presentation displays.
	/// </summary>
	public class DisplayManager : Java.Lang.Object
	{
		public const string DisplayCategoryPresentation = "android.hardware.display.category.PRESENTATION";

		public interface IDisplayListener
		{
			void OnDisplayAdded(int displayId);
			void OnDisplayChanged(int displayId);
			void OnDisplayRemoved(int displayId);
		}

		private readonly List<IDisplayListener> _listeners = new List<IDisplayListener>();

		/// <summary>
		/// The handler is ignored, and no listener is ever called.
		/// </summary>
		public void RegisterDisplayListener(IDisplayListener listener, Android.OS.Handler handler) => _listeners.Add(listener);

		public void UnregisterDisplayListener(IDisplayListener listener) => _listeners.Remove(listener);

		public Android.Views.Display[] GetDisplays(string category) =>
			category == DisplayCategoryPresentation ? new Android.Views.Display[0] : new[] { new Android.Views.Display(0, "Built-in Screen") };
	}
}
