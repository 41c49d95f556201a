/*
 * Speaks text through the Android speech engine. The first call to NativeSpeakAsync creates the
 * engine and waits for its init listener to report the outcome. Later calls reuse that outcome, so
 * a failed start makes every call throw. Each utterance flushes queued speech and gets a fresh id.
 * Its task is ended by the progress listener when speech is done or fails, or by cancellation,
 * which stops the engine. Audio focus is taken before speaking and released with a delay
 * afterwards, and PlayingSpeech is true in between.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Speech.Tts;
using XLib;
using XLib.Extras.TextToSpeech;
using XLibAndroid.Native;

namespace XLibAndroid.Extras.TextToSpeech
{
	/// <summary>
	/// Speaks through the device's speech engine, holding audio focus while it talks. The engine
	/// is created on first use and awaited until it has initialised.
	/// </summary>
	public class TextToSpeechAndroid : XTextToSpeech
	{
		/// <summary>
		/// True while an utterance is being spoken, so audio focus is not given up under it.
		/// </summary>
		public static bool PlayingSpeech { get; private set; }

		private Android.Speech.Tts.TextToSpeech _tts;

		private TaskCompletionSource<bool> _initialised;

		private TaskCompletionSource<bool> _speaking;

		private int _utteranceId;

		public TextToSpeechAndroid()
		{
			IsSupported = true;
		}

		private Task<bool> Initialise()
		{
			if (_initialised == null)
			{
				// RunContinuationsAsynchronously keeps the awaiting code from running inside the
				// listener callback that completes the task.
				_initialised = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				_tts = new Android.Speech.Tts.TextToSpeech(AndroidPlatform.AppContext, new InitListener(this));
				_tts.SetOnUtteranceProgressListener(new ProgressListener(this));
			}
			return _initialised.Task;
		}

		public override async Task NativeSpeakAsync(string text, CancellationToken cancellationToken)
		{
			if (!await Initialise())
			{
				throw new InvalidOperationException("Text to speech failed to initialise");
			}
			// Empty text only prepares the engine.
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			AndroidPlatform platform = XPlatform.Native as AndroidPlatform;
			platform?.AudioFocusStart();
			_speaking = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			PlayingSpeech = true;
			try
			{
				using (cancellationToken.Register(delegate
				{
					// Cancellation stops the engine and cancels the awaited task, so the await
					// throws TaskCanceledException.
					_tts.Stop();
					_speaking?.TrySetCanceled();
				}))
				{
					_tts.Speak(text, QueueMode.Flush, null, "XLibSpeech" + (++_utteranceId));
					await _speaking.Task;
				}
			}
			finally
			{
				// Runs whether speech finished, failed or was cancelled, so the flag is cleared
				// and focus is released in each case.
				PlayingSpeech = false;
				platform?.AudioFocusEndDelayed();
			}
		}

		private class InitListener : Java.Lang.Object, Android.Speech.Tts.TextToSpeech.IOnInitListener
		{
			private readonly TextToSpeechAndroid _owner;

			public InitListener(TextToSpeechAndroid owner) => _owner = owner;

			public void OnInit(OperationResult status) => _owner._initialised.TrySetResult(status == OperationResult.Success);
		}

		private class ProgressListener : UtteranceProgressListener
		{
			private readonly TextToSpeechAndroid _owner;

			public ProgressListener(TextToSpeechAndroid owner) => _owner = owner;

			public override void OnStart(string utteranceId)
			{
			}

			/// <summary>
			/// Any utterance's completion ends the current wait, because the id is not compared.
			/// </summary>
			public override void OnDone(string utteranceId) => _owner._speaking?.TrySetResult(true);

			public override void OnError(string utteranceId) => _owner._speaking?.TrySetException(new InvalidOperationException("Speech failed: " + utteranceId));
		}
	}
}
