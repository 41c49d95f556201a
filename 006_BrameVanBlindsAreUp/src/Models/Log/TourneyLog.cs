/*
 * Records tournament timer events as timestamped log entries. TourneyLog listens to the blinds
 * model's PropertyChanged events and turns timer start and pause, level changes and break starts
 * into LogEntryTimer or LogEntryLevel snapshots of the current level, break state and blinds text.
 * New entries go into a waiting queue. A delayed task moves them into the observable LogEntries
 * collection by swapping the waiting and processing lists under a lock, so new entries can be
 * queued while a batch is copied. Nothing is logged when AppConfig.EnableTourneyLog is off or
 * while the model is restoring state.
 */
using System;
using XLib;
using System.Collections.Generic;
using System.Linq;

namespace BrameVan.BlindsAreUp.Models.Log
{
    public class LogEntry
    {
        public readonly DateTime TimeUtc;
        public readonly DateTime TimeLocal;
        public readonly LogEntryCategory Category;
        public readonly string EventType;

        /// <summary>
        /// The local time is read once and converted, so both timestamps describe the same instant.
        /// </summary>
        public LogEntry(LogEntryCategory category, string eventType)
        {
            this.TimeLocal = DateTime.Now;
            this.TimeUtc = this.TimeLocal.ToUniversalTime();
            this.Category = category;
            this.EventType = eventType;
        }

        public override string ToString()
        {
            return TimeLocal + ": " + Category + " - " + EventType;
        }
    }

    class LogEntryTimer : LogEntry
    {
        public readonly string TimerText;
        public readonly int Level;
        public readonly bool IsOnBreak;
        public readonly string Blinds;

        public LogEntryTimer(string eventType, string timerText, int level, bool isOnBreak, string blinds) : 
            base(LogEntryCategory.Timer, eventType)
        {
            this.TimerText = timerText;
            this.Level = level;
            this.IsOnBreak = isOnBreak;
            this.Blinds = blinds;
        }

        public override string ToString()
        {
            return base.ToString() + ": TimerText='" + TimerText + "', Level=" + Level + ", IsOnBreak=" + IsOnBreak + ", Blinds='" + Blinds + "'";
        }
    }

    class LogEntryLevel : LogEntry
    {
        public readonly int Level;
        public readonly bool IsOnBreak;
        public readonly string Blinds;

        /// <summary>
        /// When blinds is omitted, ToString prints Blinds='' because concatenating a null string
        /// adds nothing.
        /// </summary>
        public LogEntryLevel(string eventType, int level, bool isOnBreak, string blinds = null) :
            base(LogEntryCategory.Level, eventType)
        {
            this.Level = level;
            this.IsOnBreak = isOnBreak;
            this.Blinds = blinds;
        }

        public override string ToString()
        {
            return base.ToString() + ": Level=" + Level + ", IsOnBreak=" + IsOnBreak + ", Blinds='" + Blinds + "'";
        }
    }

    public class TourneyLog
    {
        private XBlindsModel _blindsModel;

        /// <summary>
        /// Filled only by ProcessQueue, in batches, not as each event occurs.
        /// </summary>
        public readonly XCollection<LogEntry> LogEntries = new XCollection<LogEntry>(false);

        private List<LogEntry> _logQueueWaiting;
        private List<LogEntry> _logQueueProcessing;
        /// <summary>
        /// Set while a batch is copied. A second ProcessQueue call that arrives during that time
        /// reschedules itself instead of swapping the lists.
        /// </summary>
        private volatile bool _processing;
        private object _lockQueues = new object();
        private XDelayedTask _delayedTaskProcessQueue;

        public TourneyLog(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;
            _logQueueWaiting = new List<LogEntry>();
            _logQueueProcessing = new List<LogEntry>();
            _delayedTaskProcessQueue = new XDelayedTask(ProcessQueue, 100, false, true);
            blindsModel.PropertyChanged += BlindsModel_PropertyChanged;
        }

        #region Events

        public void TimerStarted()
        {
            AddLogEntryTimer("Timer Started");
        }

        public void TimerPaused()
        {
            AddLogEntryTimer("Timer Paused");
        }

        private void AddLogEntryTimer(string eventType)
        {
            if (!AppConfig.EnableTourneyLog)
                return;

            // The model's values are captured when the event occurs, not when the queue is later
            // processed.
            AddLogEntry(new LogEntryTimer(eventType, _blindsModel.CurrentTimeText, _blindsModel.CurrentLevel, 
                _blindsModel.IsOnBreak, _blindsModel.getCurrentBlind().getBlindsTextSingleLine()));
        }

        public void BreakStarted()
        {
            AddLogEntryLevel("Break Started");
        }

        public void LevelChanged()
        {
            AddLogEntryLevel("Level Changed");
        }

        private void AddLogEntryLevel(string eventType)
        {
            if (!AppConfig.EnableTourneyLog)
                return;

            AddLogEntry(new LogEntryLevel(eventType, _blindsModel.CurrentLevel, _blindsModel.IsOnBreak,
                _blindsModel.getCurrentBlind().getBlindsTextSingleLine()));
        }

        #endregion

        #region Queuing and Background Processing

        private void AddLogEntry(LogEntry entry)
        {
            if (!AppConfig.EnableTourneyLog)
                return;

            lock (_lockQueues)
            {
                _logQueueWaiting.Add(entry);
                // Up to ten waiting entries only restart the delayed task; from the eleventh entry
                // on, each add processes the queue immediately.
                if (_logQueueWaiting.Count <= 10)
                {
                    _delayedTaskProcessQueue.Start();
                    return;
                }
                _delayedTaskProcessQueue.RunNow();
            }
        }

        /// <summary>
        /// The lock covers only the flag check and the list swap. AddRange then runs outside it, so
        /// AddLogEntry can keep filling the new waiting list during the copy. Exceptions from
        /// AddRange are swallowed, and _processing is reset after the try.
        /// </summary>
        private void ProcessQueue()
        {
            lock (_lockQueues)
            {
                if (!XLog.Assert(_processing == false, "ProcessQueue"))
                {
                    _delayedTaskProcessQueue.Start(); // Try again later in case another task is running
                    return;
                }
                _processing = true;
                var temp = _logQueueWaiting;
                _logQueueWaiting = _logQueueProcessing;
                _logQueueProcessing = temp;
            }

            try
            {
                LogEntries.AddRange(_logQueueProcessing);
                _logQueueProcessing.Clear();
            }
            catch (Exception)
            {
            }
            _processing = false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Running logs a start or a pause depending on its new value. IsOnBreak logs only when a
        /// break begins, never when it ends, and other properties are ignored.
        /// </summary>
        void BlindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_blindsModel.RestoringState)
                return;

            switch (e.PropertyName)
            {
                case ("Running"):
                    {
                        if (_blindsModel.Running)
                        {
                            TimerStarted();
                            break;
                        }
                        TimerPaused();
                        break;
                    }
                case ("CurrentLevel"):
                    {
                        LevelChanged();
                        break;
                    }
                case ("IsOnBreak"):
                    {
                        if (_blindsModel.IsOnBreak)
                        {
                            BreakStarted();
                        }
                        break;
                    }
            }
        }

        #endregion
    }
}
