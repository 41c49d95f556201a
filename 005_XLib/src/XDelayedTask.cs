using System;
using System.Threading;
using System.Threading.Tasks;
using static XLib.XLog;

namespace XLib
{
    /// <summary>
    /// A delayed task (a.k.a. a debounce task).
    /// 
    /// An XDelayedTask has an action to be executed after an optional specified delay period.  Calls to
    /// the `Start()` method will wait for the specified delay time (unless an explicit delay is specified)
    /// and then runs the action method.  However, if subsequent calls to `Start()` are made, the delay timer
    /// is restarted from the beginning for each call.  This is useful, for example to save changes to the
    /// UI for example, or save an application preference.  In such cases, the user can press many keys or adjust
    /// a slider to a new position, with each action starting the delay timer.  Only when the user pauses making
    /// a change will the delay time be allowed to elapse and then the action will be run once only.
    /// </summary>
    public class XDelayedTask
    {
        #region Fields

        /// <summary>
        /// This counter is shared by all instances. Interlocked.Increment keeps ids unique when
        /// tasks are created on several threads.
        /// </summary>
        private static int _lastId = 0;

        private Action _action;
        private int _delay;
        private Timer? _timer;
        private readonly object _lock = new object();
        private volatile bool _started;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Create a new delayed task with the specified action and default delay.
        /// </summary>
        /// <param name="action">The action to be performed.</param>
        /// <param name="delay">The default length of time to delay by.</param>
        /// <param name="runOnUIThread">True if the action will always run on the UI thread.</param>
        /// <param name="restartTimerOnStart">True if timer should be restarted if it has already started.</param>
        public XDelayedTask(Action action, int delay, bool runOnUIThread = false, bool restartTimerOnStart = true)
            : this(null, action, delay, runOnUIThread, restartTimerOnStart)
        {
        }

        /// <summary>
        /// Create a new delayed task with the specified action and default delay, and optionally
        /// explicitly specify whether the timer should be restarted if it has already started.
        /// </summary>
        /// <param name="name">The name of the task.</param>
        /// <param name="action">The action to be performed.</param>
        /// <param name="delay">The default length of time to delay by.</param>
        /// <param name="runOnUIThread">True if the action will always run on the UI thread.</param>
        /// <param name="restartTimerOnStart">True if timer should be restarted if it has already started.</param>
        public XDelayedTask(string? name, Action action, int delay, bool runOnUIThread = false, bool restartTimerOnStart = true)
        {
            // The id is used only for the default name, so the first unnamed task is called "#1".
            int taskId = Interlocked.Increment(ref _lastId);
            Name = name ?? $"#{taskId}";
            _action = action;
            _delay = delay;
            RunOnUIThread = runOnUIThread;
            RestartTimerOnStart = restartTimerOnStart;
        }

        #endregion

        #region Action-Related

        /// <summary>
        /// Flag stating whether or not this task always should run on the UI thread.
        /// </summary>
        public bool RunOnUIThread { get; set; }

        /// <summary>
        /// Flag stating whether calling `Start()` after the task has already been
        /// started should cause the timer to be restarted.
        /// 
        /// If true, the task will not be performed until the delay time has elapsed since
        /// the last call to `Start()`.  If false, subsequent calls to `Start()` are ignored
        /// unless the task has already been run, in which case the delay timer will be restarted.
        /// </summary>
        public bool RestartTimerOnStart { get; set; }

        /// <summary>
        /// Start the task, with the default delay.
        /// </summary>
        public void Start()
        {
            Start(_delay);
        }

        /// <summary>
        /// Start the task, with the specified delay.
        /// </summary>
        /// <param name="delay">The delay time to run the task by.</param>
        public void Start(int delay)
        {
            // With RestartTimerOnStart false, a pending start is kept as it is, so the first delay
            // wins. Once the task has run or been cancelled, _started is false and the next Start
            // arms the timer again. _started is read without the lock; volatile makes sure the
            // latest value is seen.
            if (!_started || RestartTimerOnStart)
            {
                StartDelayTimer(delay);
            }
        }

        /// <summary>
        /// Cancel the task prior to it running.  Does nothing if the task is not yet run.
        /// </summary>
        /// <returns>True if a cancellation occurred.</returns>
        public bool Cancel()
        {
            return CancelDelayTimer();
        }

        /// <summary>
        /// Cancel the delay timer (if it has not yet elapsed) and immediately run the action.
        /// 
        /// By default the action is run on the calling thread which may be a background thread.
        /// Specify `true` in `runOnUIThread` to automatically run on the UI thread if required.
        /// </summary>
        public void RunNow(bool runOnUIThread = false)
        {
            RunAction(runOnUIThread);
        }

        /// <summary>
        /// Cancel the delay timer (if it has not yet elapsed) and immediately run the action,
        /// but only if the action is currently pending.  If the action has already completed or
        /// no action was recently started, the method does nothing.
        /// 
        /// By default the action is run on the calling thread which may be a background thread.
        /// Specify `true` in `runOnUIThread` to automatically run on the UI thread if required.
        /// </summary>
        public void RunNowIfPending(bool runOnUIThread = false)
        {
            if (_started)
            {
                RunAction(runOnUIThread);
            }
        }

        /// <summary>
        /// Cancel the delay timer (if it has not yet elapsed) and immediately run the action,
        /// but only if the action is currently pending.  If the action has already completed or
        /// no action was recently started, the method does nothing.
        /// </summary>
        public async Task RunNowIfPendingAsync()
        {
            if (_started)
            {
                // Passing true runs the action on the UI thread, and this pool thread waits for it.
                await Task.Run(() => RunAction(true));
            }
        }

        /// <summary>
        /// True if the task has been started but not yet completed.
        /// </summary>
        public bool IsRunPending
        {
            get { return _started; }
        }

        private void RunAction(bool runOnUIThread)
        {
            // Cancelling first stops a pending timer from firing a second run after this direct
            // run.
            CancelDelayTimer();
            if (_action == null)
            {
                return;
            }

            // Either the RunOnUIThread property or the runOnUIThread argument selects this branch.
            // On the UI thread, or when the argument asks for it, the action runs (or is waited
            // for) before this returns; only a call from another thread without the argument, such
            // as the timer's, posts it.
            if (RunOnUIThread || runOnUIThread)
            {
                XObject.RunOnUIThread(_action, runOnUIThread || XObject.OnUIThread);
                return;
            }

            _action?.Invoke();
        }

        #endregion

        /// <summary>
        /// Name of the task, for debugging purposes.
        /// </summary>
        public readonly string Name;

        #region Simple Time-Delay Timer

        /// <summary>
        /// Delay elapsed callback function (runs on timer thread).
        /// </summary>
        /// <param name="state">Not used.</param>
        private void TimerCallback(object? state)
        {
            // This runs on a timer thread. Exceptions are logged so that none escape the timer
            // thread.
            try
            {
                lock (_lock)
                {
                    // A Cancel may have cleared _started after this callback was queued. Checking
                    // under the lock drops such a stale fire.
                    if (!_started)
                    {
                        return;
                    }
                    _started = false;
                }

                // This passes false, and a timer thread is not the UI thread, so the action runs
                // here unless the RunOnUIThread property is set.
                RunAction(false);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        /// <summary>
        /// Start the delay timer with the specified delay.
        /// If the timer has already been started, the old delay is cancelled and the new delay is applied.
        /// </summary>
        /// <param name="delay">The length of the delay.</param>
        private void StartDelayTimer(int delay)
        {
            try
            {
                // Double-checked creation makes sure only one Timer is made, even when Start calls
                // race.
                if (_timer == null)
                {
                    lock (_lock)
                    {
                        if (_timer == null)
                        {
                            // The timer is created with no due time, so it stays idle until Change
                            // arms it.
                            _timer = new Timer(TimerCallback);
                        }
                    }
                }

                lock (_lock)
                {
                    // The flag is set and the timer re-armed under one lock. Change replaces any
                    // earlier due time, which is what restarts the delay. A period of Infinite
                    // makes the timer fire once.
                    _started = true;
                    _timer.Change(delay, Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        /// <summary>
        /// Cancel an existing delay timer, canceling the delay period and preventing the callback from being
        /// called.  This method does nothing if the delay timer has not been previously initialized or started.
        /// 
        /// Thread safety: It is possible that the callback may execute on another thread after this method is called,
        /// if it is called from another thread.  The timer object is locked when modifying timer state, and checks
        /// the enabled flag when executing the callback, so if this method has already set the flag to false then
        /// the callback will not have any effect.
        /// 
        /// If the application calls this method just before the timer is disposed of (in a multi-threaded environment)
        /// then it is possible that the callback may access the object after it has been disposed of, but it will be a no-op.
        /// </summary>
        private bool CancelDelayTimer()
        {
            bool cancelled = false;
            try
            {
                // Before the first Start there is no timer, and the method returns false.
                if (_timer != null)
                {
                    lock (_lock)
                    {
                        if (_started)
                        {
                            // The method reports true only when a run was actually pending.
                            cancelled = true;
                        }
                        _started = false;
                        // This disarms the timer. A callback that is already running still exits
                        // at its _started check.
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
            return cancelled;
        }

        #endregion
    }
}
