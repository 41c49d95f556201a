// Stand-in for Android.Speech.Tts of Mono.Android: a speech engine with no audio output; it
// initialises at once and each utterance starts and is done straight away (from the UI thread's
// queue).
using System;
using Android.Content;
using Android.OS;

namespace Android.Speech.Tts
{
	public enum OperationResult
	{
		Error = -1,
		Success = 0,
	}

	public enum QueueMode
	{
		Flush = 0,
		Add = 1,
	}

	public abstract class UtteranceProgressListener : Java.Lang.Object
	{
		public abstract void OnStart(string utteranceId);
		public abstract void OnDone(string utteranceId);
		public abstract void OnError(string utteranceId);
	}

	public class TextToSpeech : Java.Lang.Object
	{
		public interface IOnInitListener
		{
			void OnInit(OperationResult status);
		}

		private UtteranceProgressListener _listener;

		public TextToSpeech(Context context, IOnInitListener listener)
		{
			Run(() => listener?.OnInit(OperationResult.Success));
		}

		private static void Run(Action action)
		{
			if (Looper.MainLooper != null)
				new Handler(Looper.MainLooper).Post(action);
			else
				action();
		}

		public OperationResult SetOnUtteranceProgressListener(UtteranceProgressListener listener)
		{
			_listener = listener;
			return OperationResult.Success;
		}

		public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
		{
			Run(() =>
			{
				_listener?.OnStart(utteranceId);
				_listener?.OnDone(utteranceId);
			});
			return OperationResult.Success;
		}

		public OperationResult Stop() => OperationResult.Success;

		public void Shutdown() { }
	}
}
