/*
 * Turns application logging on and off through a static facade that owns at most one AppLogFile,
 * and manages the dated log files kept in the public app storage folder. Settings given to the
 * facade are kept in static fields: they are copied into the writer when logging starts and pushed
 * into a running writer at once. The writer subscribes to XLog events, filters them by level and
 * category, and hands the rest to an async queue. A background task drains that queue and writes
 * each entry in arrival order, so logging callers do not write the file themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XLib.Threading;

namespace XLib
{
    //
    //  The AppLog class handles writing the application's log file
    //  and managing the lifecycle of the log file writer.
    //
    //  To start logging:
    //      AppLog.Enabled = true;
    //
    //  To stop logging:
    //      AppLog.Enabled = false;
    //
    public static class AppLog
    {
        
        private static bool _enableInfoCatLogging = false;
        
        private static int _maxDaysToKeepLogFiles = 365;
        
        private static Func<string> _additionalInfoOnError = null;

        private static AppLogFile _appLogfile;

        /// <summary>
        /// Write-only switch: true creates a writer only if none exists, and false disposes one
        /// only if it exists, so assigning the same value twice does nothing.
        /// </summary>
        public static bool Enabled
        {
            set
            {
                if(value && _appLogfile == null)
                {
                    StartLogging();
                }
                else if(!value && _appLogfile != null)
                {
                    StopLogging();
                }
            }
        }
        
        /// <summary>
        /// The static field outlives restarts of logging; a running writer gets the new value at
        /// once, otherwise StartLogging copies it in later.
        /// </summary>
        public static bool EnableInfoCatLogging
        {
            get => _enableInfoCatLogging;
            set
            {
                _enableInfoCatLogging = value;
                if (_appLogfile != null)
                {
                    _appLogfile.EnableInfoCatLogging = _enableInfoCatLogging;
                }
            }
        }

        public static int MaxDaysToKeepLogFiles
        {
            set
            {
                _maxDaysToKeepLogFiles = value;
                if (_appLogfile != null)
                {
                    _appLogfile.MaxDaysToKeepLogFiles = _maxDaysToKeepLogFiles;
                }
            }
        }

        public static Func<string> AdditionalInfoOnError
        {
            set
            {
                _additionalInfoOnError = value;
                if (_appLogfile != null)
                {
                    _appLogfile.AdditionalInfoOnError = _additionalInfoOnError;
                }
            }
        }

        /// <summary>
        /// Deletes every file named AppShortName plus a six-character segment plus .log; a file
        /// that cannot be deleted is logged and skipped. Afterwards FirstWrite is set again on the
        /// running writer, so its next write goes through its first-write handling.
        /// </summary>
        public static void DeleteAllDatedLogFiles()
        {
            try
            {
                foreach (string fileName in Directory.GetFiles(XPlatform.FileSystem.PublicAppStoragePath, XPlatform.AppShortName + ".??????.log"))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        XLog.Error(ex);
                    }
                }

                if (_appLogfile != null)
                {
                    _appLogfile.FirstWrite = true;
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }
        public static Task DeleteAllDatedLogFilesAsync()
        {
            return Task.Run(DeleteAllDatedLogFiles);
        }

        /// <summary>
        /// Lists the same six-character dated files, sorted as strings; when that segment is a
        /// yyMMdd date, as GetDateFromLogFile expects, string order matches date order within one
        /// century.
        /// </summary>
        public static async Task<List<string>> GetDatedLogFiles()
        {
            List<string> datedLogFiles = null;
            await Task.Run(() =>
            {
                datedLogFiles = Directory.GetFiles(XPlatform.FileSystem.PublicAppStoragePath, XPlatform.AppShortName + ".??????.log").ToList();
                datedLogFiles.Sort();
            });

            return datedLogFiles;
        }

        /// <summary>
        /// Reads the date from the second-to-last dot-separated part, so "Name.yyMMdd.log" parses
        /// even when folder names contain dots. Null, blank, dotless or unparsable input returns
        /// DateTime.MinValue instead of throwing, and a parsed result is marked as local time.
        /// </summary>
        public static DateTime GetDateFromLogFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return DateTime.MinValue;
            }

            string[] parts = path.Split('.');
            if (parts.Length < 2)
            {
                return DateTime.MinValue;
            }

            if (!DateTime.TryParseExact(parts[parts.Length - 2],
                                  "yyMMdd",
                                  CultureInfo.InvariantCulture,
                                  DateTimeStyles.AssumeLocal,
                                  out DateTime br_date))
            {
                return DateTime.MinValue;
            }

            return br_date;
        }


        /// <summary>
        /// Copies the stored settings into the new writer first, then schedules removal of outdated
        /// dated files on a background thread three seconds later, which keeps that work off
        /// startup.
        /// </summary>
        static void StartLogging()
        {
            if (_appLogfile != null)
            {
                return;
            }

            _appLogfile = new AppLogFile();
            _appLogfile.EnableInfoCatLogging = EnableInfoCatLogging;
            _appLogfile.MaxDaysToKeepLogFiles = _maxDaysToKeepLogFiles;
            _appLogfile.AdditionalInfoOnError = _additionalInfoOnError;

            // Delete old log files after a few seconds (no hurry)
            XObject.PostToBackgroundThreadDelayed(
                _appLogfile.DeleteOldDatedLogFiles,
                3000);
        }

        /// <summary>
        /// Dispose detaches the writer from XLog and cancels its queue consumer; clearing the field
        /// lets a later Enabled = true create a fresh writer.
        /// </summary>
        static void StopLogging()
        {
            if (_appLogfile == null)
            {
                return;
            }

            _appLogfile?.Dispose();
            _appLogfile = null;
        }
    }

    // Implements a serial writer that runs on a background thread.
    class AppLogFile : XLogFile
    {
        // a token source; we can cancel this source
        CancellationTokenSource _cts;

        readonly object _lock = new object();
        /// <summary>
        /// Log events waiting to be written: the XLog event handler adds to it and the task started
        /// by StartListening takes from it.
        /// </summary>
        readonly AsyncQueue<XLogEventArgs> _queue = new();

        public bool EnableInfoCatLogging;
        public Func<string> AdditionalInfoOnError;

        public AppLogFile() : base(XLogLevel.Info)
        {
            StartListening();
        }

        // Stop receiving log events and stop the listener task.
        public override void Dispose()
        {
            // Call parent's Dispose, which will decouple XLog events and stop any further buffering
            base.Dispose();
            StopListening();
        }
        
        //
        //  The Listeners
        // 
        // Kick off the output listener task, manually
        //
        public bool IsListening => _cts != null;

        /// <summary>
        /// Refuses to start twice, using IsListening as the check. The consumer awaits queue items
        /// with the token, so cancellation ends the loop. A failed write is swallowed so that one
        /// bad entry does not stop the loop, and the finally block clears _cts, which is what turns
        /// IsListening false again.
        /// </summary>
        public void StartListening()
        {
            if (!XLog.Assert(!IsListening, "!" + nameof(IsListening), nameof(StartListening)))
            {
                return;
            }

            // To cancel the listening task externally, we have to create a new token source.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // Start a listener task, on a background thread, that calls
            // InternalWrite() for each queued log event.

            _ = Task.Run(async () =>
            {
                try
                {
                    await foreach (var buffer in _queue.WithCancellation(token))
                    {
                        try
                        {
                            // Categorised entries are prefixed with their category, uncategorised
                            // Warning-or-higher entries with their level, and the rest are written
                            // bare.
                            if (buffer.HasCategory)
                            {
                                InternalWrite($"[{buffer.Category}] {buffer.Message}");
                            }
                            else if (buffer.LogLevel >= XLogLevel.Warning)
                            {
                                InternalWrite($"[{buffer.LogLevel}] {buffer.Message}");
                            }
                            else
                            {
                                InternalWrite(buffer.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // An Enqueue may still try to use the token source - so mark the thread as gone.
                    _cts = null;
                }
            });
        }

        /// <summary>
        /// Only requests cancellation; _cts becomes null later, when the consumer reaches its
        /// finally block, so IsListening can stay true briefly after this returns.
        /// </summary>
        public void StopListening()
        {
            if (!XLog.Assert(IsListening, nameof(IsListening), nameof(StopListening)))
            {
                return;
            }

            try
            {
                _cts?.Cancel();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each new log file starts with a header giving app name and version, platform and OS
        /// version, plus the device model on Android.
        /// </summary>
        protected override void OnNewLogFile()
        {
            base.OnNewLogFile();

            Write(XPlatform.AppLongName + " v" + XPlatform.AppVersion);            
            Write("Platform: " + XPlatform.Native.PlatformOS + " - " + XPlatform.Native.OSVersion);

            if (XPlatform.IsAndroid)
            {
                Write("Device: " + XPlatform.DeviceModel);
            }
        }

        /// <summary>
        /// Below Info is dropped. Info passes only when EnableInfoCatLogging is on and the event
        /// has a category, and other levels at or above Info pass. Example: an uncategorised Info
        /// message is dropped even with EnableInfoCatLogging true.
        /// </summary>
        protected override void XLog_LogEvent(object sender, XLogEventArgs e)
        {
            if (e.LogLevel < XLogLevel.Info)
            {
                return;
            }

            if(e.LogLevel == XLogLevel.Info)
            {
                // Only log Info messages if we are configured to do so.

                if(!EnableInfoCatLogging || !e.HasCategory)
                {
                    return;
                }
            }

            _queue.Enqueue(e);
            
            // Call any additional info dump function
            if (AdditionalInfoOnError != null)
            {
                if (e.LogLevel == XLogLevel.Error || e.LogLevel == XLogLevel.Info)
                {
                    var add_info = AdditionalInfoOnError?.Invoke();
                    if (!string.IsNullOrWhiteSpace(add_info))
                    {
                        var add_alog_args = new XLogEventArgs(XLogLevel.Info, add_info, null);
                        _queue.Enqueue(add_alog_args);
                    }
                }
            }
        }


        // This listener method uses internal writing.
        void InternalWrite(string s)
        {
            // Every queued entry goes out at Info level through the base writer, with any level or
            // category already folded into the text.
            Write(XLogLevel.Info, s);
        }
    }

    //***********************************************************************************************
}
