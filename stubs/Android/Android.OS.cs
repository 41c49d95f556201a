// Stand-in for Android.OS of Mono.Android: the UI thread's Looper (a message queue with a
// SynchronizationContext posting into it), Handler, Bundle, Build and the plain system services
// (vibrator, power) the code asks for.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// A thread's message queue. Prepare() makes one for the current thread and installs a
	/// SynchronizationContext that posts into it; Loop() runs its messages until Quit().
	/// </summary>
	public sealed class Looper : Java.Lang.Object
	{
		[ThreadStatic]
		private static Looper _current;

		private readonly object _lock = new object();
		private readonly List<(long due, long seq, Action action)> _queue = new List<(long, long, Action)>();
		private long _seq;
		private bool _quit;

		public Thread Thread { get; }

		private Looper()
		{
			Thread = Thread.CurrentThread;
		}

		public static Looper MainLooper { get; private set; }

		public static Looper MyLooper() => _current;

		public static void Prepare()
		{
			// A second Prepare on the same thread replaces its Looper here; Android throws
			// instead, allowing one Looper per thread.
			_current = new Looper();
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(_current));
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			MainLooper = _current;
		}

		public static void Loop()
		{
			Looper looper = _current;
			if (looper == null)
				throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
			looper.Run();
		}

		public void Quit()
		{
			lock (_lock)
			{
				// Pending messages stay queued and a later Loop() runs them, and Enqueue still
				// accepts work; Android's quit() drops the pending messages and refuses new ones.
				_quit = true;
				Monitor.PulseAll(_lock);
			}
		}

		internal static long Now => Environment.TickCount64;

		internal void Enqueue(Action action, long delayMillis)
		{
			lock (_lock)
			{
				_queue.Add((Now + Math.Max(0, delayMillis), _seq++, action));
				Monitor.PulseAll(_lock);
			}
		}

		internal void Remove(Action action)
		{
			lock (_lock)
				_queue.RemoveAll(m => m.action == action);
		}

		private void Run()
		{
			_quit = false;
			while (true)
			{
				Action next = null;
				lock (_lock)
				{
					while (next == null)
					{
						if (_quit)
							return;
						int ix = -1;
						for (int i = 0; i < _queue.Count; i++)
							if (ix == -1 || _queue[i].due < _queue[ix].due || (_queue[i].due == _queue[ix].due && _queue[i].seq < _queue[ix].seq))
								ix = i;
						if (ix == -1)
						{
							Monitor.Wait(_lock);
							continue;
						}
						long wait = _queue[ix].due - Now;
						if (wait > 0)
						{
							Monitor.Wait(_lock, (int)Math.Min(wait, int.MaxValue));
							continue;
						}
						next = _queue[ix].action;
						_queue.RemoveAt(ix);
					}
				}
				next();
			}
		}
	}

	/// <summary>
	/// The UI thread's SynchronizationContext: Post queues on the Looper, Send runs inline on the
	/// Looper's thread and otherwise queues and waits.
	/// </summary>
	public sealed class LooperSynchronizationContext : SynchronizationContext
	{
		private readonly Looper _looper;

		public LooperSynchronizationContext(Looper looper) => _looper = looper;

		public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == _looper.Thread)
			{
				d(state);
				return;
			}
			using var done = new ManualResetEventSlim();
			Exception error = null;
			_looper.Enqueue(() =>
			{
				try { d(state); }
				catch (Exception ex) { error = ex; }
				finally { done.Set(); }
			}, 0);
			done.Wait();
			if (error != null)
				throw error;
		}

		public override SynchronizationContext CreateCopy() => this;
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper _looper;

		public Handler(Looper looper) => _looper = looper;

		public Looper Looper => _looper;

		public bool Post(Action action)
		{
			_looper.Enqueue(action, 0);
			// Always true here; Android's Handler returns false when its Looper is quitting.
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			_looper.Enqueue(action, delayMillis);
			return true;
		}

		public void RemoveCallbacks(Action action) => _looper.Remove(action);
	}

	public class Bundle : Java.Lang.Object
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public void Remove(string key) => _values.Remove(key);

		public bool ContainsKey(string key) => _values.ContainsKey(key);

		public object Get(string key) => _values.TryGetValue(key, out var v) ? v : null;

		private T Read<T>(string key, T defaultValue) => _values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

		public int GetInt(string key) => Read(key, 0);
		public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
		public long GetLong(string key, long defaultValue) => Read(key, defaultValue);
		public float GetFloat(string key, float defaultValue) => Read(key, defaultValue);
		public double GetDouble(string key, double defaultValue) => Read(key, defaultValue);
		public string GetString(string key) => Read<string>(key, null);
		public string GetString(string key, string defaultValue) => Read(key, defaultValue);

		public void PutInt(string key, int value) => _values[key] = value;
		public void PutLong(string key, long value) => _values[key] = value;
		public void PutFloat(string key, float value) => _values[key] = value;
		public void PutDouble(string key, double value) => _values[key] = value;
		public void PutString(string key, string value) => _values[key] = value;
	}

	public enum VersionCodes
	{
		Lollipop = 21,
		M = 23,
		O = 26,
		R = 30,
		S = 31,
		Tiramisu = 33,
		UpsideDownCake = 34,
	}

	/// <summary>
	/// A plain device: the newest API level the code knows, no emulator hardware name.
	/// </summary>
	public static class Build
	{
		public static string Hardware => "stub";
		public static string Manufacturer => "Android";
		public static string Model => "Stand-in";

		public static class VERSION
		{
			public static VersionCodes SdkInt => VersionCodes.UpsideDownCake;
		}
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	public static class Process
	{
		public static int MyPid() => Environment.ProcessId;

		public static void KillProcess(int pid)
		{
			// Any other pid is ignored here, and the own process exits normally; Android kills a
			// process of the same user id at once by signal.
			if (pid == Environment.ProcessId)
				Environment.Exit(0);
		}
	}

	public class VibrationEffect : Java.Lang.Object
	{
		public long[] Timings { get; private set; }

		/// <summary>
		/// The repeat index is dropped and not checked; Android keeps it and throws when it falls
		/// outside the timings.
		/// </summary>
		public static VibrationEffect CreateWaveform(long[] timings, int repeat) => new VibrationEffect { Timings = timings };
	}

	public class VibrationAttributes : Java.Lang.Object
	{
		public int Usage { get; private set; }

		public static VibrationAttributes CreateForUsage(int usage) => new VibrationAttributes { Usage = usage };
	}

	/// <summary>
	/// A device without a vibrator motor: vibrating does nothing.
	/// </summary>
	public class Vibrator : Java.Lang.Object
	{
		public bool HasVibrator => false;

		public void Vibrate(VibrationEffect effect) { }
		public void Vibrate(VibrationEffect effect, VibrationAttributes attributes) { }
		public void Vibrate(long[] pattern, int repeat) { }
	}

	public class VibratorManager : Java.Lang.Object
	{
		public Vibrator DefaultVibrator { get; } = new Vibrator();
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1,
	}

	public class PowerManager : Java.Lang.Object
	{
		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

		public class WakeLock : Java.Lang.Object
		{
			public WakeLock(string tag) => Tag = tag;

			public string Tag { get; }

			public bool IsHeld { get; private set; }

			public void Acquire() => IsHeld = true;

			/// <summary>
			/// A plain flag here: Android's wake locks count Acquire calls by default, so one
			/// Release after two Acquires keeps them held, and releasing one not held throws.
			/// </summary>
			public void Release() => IsHeld = false;
		}
	}
}
