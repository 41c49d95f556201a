using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using static XLib.XLog;
using XLib.IO;

namespace XLib
{
    /// <summary>
    /// Provides log facilities such as error/information messages and assertions.
    /// 
    /// </summary>
    public static class XLog
	{
        #region Constructors/Destructors

        /// <summary>
        /// Default (static) constructor for XLog class.
        /// </summary>
		static XLog()
		{
            // Initialise to minimum log level to Info, which is default.
            Reset();
		}

        /// <summary>
        /// Returns a comma-delimited string list of the passed parameters.
        /// </summary>
        /// <param name="cats"></param>
        /// <returns></returns>
        public static string Cats(params string[] cats)
        {
            // Items are joined with no spaces. An empty array gives an empty string, and null
            // elements become empty items.
            return string.Join(",", cats);
        }

        /// <summary>
        /// Reset all settings back to defaults.
        /// </summary>
        public static void Reset()
        {
            // Minimum log level for logging.  Anything less than this will be invisible.
            XLog.MinimumLogLevel = XLogLevel.Info;

            // Clear the lists of debug categories.
            _debugCategories = null;
            // Reset does not clear RecentErrors, FilterTexts, the file settings or ThrowOnError.
            _debugCategoriesForNamespaces = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The initial value equals the one Reset sets, so the Reset in the static constructor
        /// raises no LogLevelChanged.
        /// </summary>
        private static XLogLevel _minimumLogLevel = XLogLevel.Info;
        private static bool _debuggerBreakOnError = true;
        private static bool _throwOnError = false;

        /// <summary>
        /// Set the minimum logging level to either `XLogLevel.Debug`, `XLogLevel.Info`, `XLogLevel.Warning` or `XLogLevel.Error`
        /// to determine what types of messages is displayed.
        /// </summary>
        public static XLogLevel MinimumLogLevel
        {
            get { return _minimumLogLevel; }
            set
            {
                // The event is raised only on an actual change.
                if (_minimumLogLevel != value)
                {
                    _minimumLogLevel = value;
                    LogLevelChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// If true, any calls to :see:`Error`, `InternalError` or any of the assert methods
        /// will also throw a new .NET exception after writing to the logger.  Use this only
        /// for unit testing, or as part of a unit testing mode that can be turned on/off.
        /// </summary>
        public static bool ThrowOnError
        {
            get { return _throwOnError; }
            set { _throwOnError = value; }
        }

        private static event EventHandler<EventArgs>? LogLevelChanged;

        #endregion

        #region Events

        public static event EventHandler<XLogEventArgs>? LogEvent;

        #endregion

        #region Categories

        private static List<string>? _debugCategories = null; // List of console debugging categories - other than level

        public static bool DebugCategoriesInLogMessages = true;

        public static string RecentErrors = "";

        public static readonly string CatAll = "All";
        public static readonly string CatAdverts = "Adverts";
        public static readonly string CatApp = "App";
        public static readonly string CatIO = "IO";
        public static readonly string CatSound = "Sound";
        public static readonly string CatSpeech = "Speech";
        public static readonly string CatLayout = "Layout";
        public static readonly string CatMouse = "Mouse";
        public static readonly string CatRequiresLayout = "RequiresLayout";
        public static readonly string CatNativeLayout = "NativeLayout";
        public static readonly string CatSaveRestore = "SaveRestore";
        public static readonly string CatResources = "Resources";
        public static readonly string CatKeyboard = "Keyboard";
        public static readonly string CatNativeKeyboard = "NativeKeyboard";
        public static readonly string CatLanguage = "Language";

        #endregion

        #region Core Output Functions

        /// <summary>
        /// Output a log message.
        /// </summary>
        /// <param name="level">The level/type of the log message, e.g. debug, info, warning, error.</param>
        /// <param name="message">The log message to output.</param>
        /// <param name="category">Optional log category.</param>
        public static void Log(XLogLevel level, string message, string? category = null)
        {
            // Never output a null string - converts to a more helpful value
            if (message == null)
                message = "";

            // Check the type of log message -- some may be disabled
            int msgLogLevel = (int)level;
            // The minimum level is read once, so one message is judged against a single value.
            int outputLogLevel = (int)_minimumLogLevel;

            // Record errors for error report output
            if (msgLogLevel >= (int)XLogLevel.Error)
            {
                // For Error and any higher level, only the first line of the message is kept, with
                // a UTC timestamp.
                var now = DateTime.UtcNow;
                int pos = message.IndexOfAny(new char[] { '\n', '\r' });
                string errorFirstLine = pos == -1 ? message : message.Substring(0, pos);
                string errorMessageToSend = $"{now.ToShortDateString()} {now.ToLongTimeString()}:\n{errorFirstLine}\n";
                RecentErrors += errorMessageToSend;
                int recentErrorsLength = RecentErrors.Length;
                // This keeps the last 4000 characters, which may cut the oldest entry part-way
                // through.
                if (recentErrorsLength > 4000)
                {
                    RecentErrors = RecentErrors.Substring(recentErrorsLength - 4000);
                }
            }

            // The level filter applies to console output only. File logging and LogEvent below
            // ignore MinimumLogLevel.
            if (msgLogLevel >= outputLogLevel)
            {
                if (category != null)
                {
                    WriteLineFiltered(level, $"{level}: [{category}] {message}");
                }
                else
                {
                    WriteLineFiltered(level, level.ToString() + ": " + message);
                }
            }

            if (LogFileEnabled)
            {
                if (category != null)
                {
                    // A category takes priority in the file line. Warnings and above without a
                    // category get a level tag; everything else is written bare.
                    LogToFile(level, "[" + category + "] " + message);
                }
                else if (level >= XLogLevel.Warning)
                {
                    LogToFile(level, $"[{level}] {message}");
                }
                else
                {
                    LogToFile(level, message);
                }
            }

            // Let others know that something was logged by XLog
            try
            {
                // Listeners get the raw message without the level prefix, including messages below
                // the minimum level.
                LogEvent?.Invoke(null, new XLogEventArgs(level, message, category));
            }
            catch (Exception e)
            {
                // Handler failures are reported through WriteLine rather than Log, so LogEvent is
                // not raised again.
                WriteLine(XLogLevel.Error, "Exception raised by LogEvent handler: " + e.ToString());

                if (_throwOnError)
                {
                    throw new Exception(message, e);
                }
            }

            // Throw an exception if _throwOnError is set
            if (_throwOnError && msgLogLevel >= (int)XLogLevel.Error)
            {
                // This is reached after the console, file and listeners, so the error is recorded
                // before it is thrown.
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Null turns filtering off. An empty array drops every message. Matching is a
        /// case-insensitive substring test.
        /// </summary>
        public static string[]? FilterTexts = null;

        public static bool DEBUGCAT = false;
        public static bool IsDebug = false;

        private static List<string>? _debugCategoriesForNamespaces = null;

        public static void WriteLineFiltered(XLogLevel level, string message)
        {
            // Allow filtering by keyword using XLog.FilterTexts = new[] { "DnD" }
            if (FilterTexts != null)
            {
                bool found = false;
                foreach (string filterText in FilterTexts)
                {
                    if (message.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return;
                }
            }

            WriteLine(level, message);
        }

        /// <summary>
        /// Output a log message and new line to the output device.
        /// 
        /// Should not normally be called by application - use `Log()` instead which includes logging level.
        /// </summary>
        /// <param name="message">Message to print.</param>
        public static void WriteLine(XLogLevel level, string message)
        {
            XPlatform.LogMessage(level, message);
        }

        #endregion

        #region Block Timings

        private static List<string> _blockLevelNames = new List<string>();
        private static List<Stopwatch> _blockLevelStartTimes = new List<Stopwatch>();
        public static bool BlockShowTimings = true;
        private static bool _delayedBlockTimingsEnabled = false;
        private static object _lockBlockCount = new object();
        private static int _blockCountLogged = 0;
        private static int _blockCountAll = 0;
        private static Stopwatch? _stopwatchFirstBlock = null;
        private static long _ticksLastBlockElapsed = 0L;
        private static long _elapsedLifetimeTicks = 0L;

        #endregion

        #region Loggingtegorized Levels (Info, Warning, Error)

        /// <summary>
        /// Output an information message.
        /// </summary>
        /// <param name="message">The log message to output.</param>
        public static void Info(string message)
        {
            XLog.Log(XLogLevel.Info, message);
        }

        /// <summary>
        /// Output an information message built from a composite format string and its arguments.
        /// </summary>
        /// <param name="format">The composite format string, e.g. "Level = {0}".</param>
        /// <param name="args">The values for the format items.</param>
        public static void Info(string format, params object[] args)
        {
            XLog.Log(XLogLevel.Info, string.Format(format, args));
        }

        /// <summary>
        /// Output an information message.
        /// </summary>
        /// <param name="message">The log message to output.</param>
		public static void InfoCat(string cat, string message)
		{
			XLog.Log(XLogLevel.Info, message, cat);
		}

        /// <summary>
        /// Output a warning message.
        /// </summary>
        /// <param name="message">The log message to output.</param>
        public static void Warning(string message)
        {
            XLog.Log(XLogLevel.Warning, message);
        }

        /// <summary>
        /// Output an error message.
        /// This function always returns false, so can be used in conditional statements
        /// such as `if (someProblem) return XLog.Error("Problem with something")`.
        /// </summary>
        /// <param name="message">The log message to output.</param>
        public static bool Error(string message)
        {
            // The stack trace starts at the caller of Error.
            XLog.Log(XLogLevel.Error, message + GetStackTraceLines());
            return false;
        }

        /// <summary>
        /// Output an error message.
        /// This function always returns false, so can be used in conditional statements
        /// such as `if (someProblem) return XLog.Error("Problem with something")`.
        /// </summary>
        /// <param name="exception">The exception to log and output.</param>
        public static bool Error(Exception exception)
        {
            try
            {
                // The empty catch also absorbs the exception Log throws under ThrowOnError, so
                // this overload never throws. A null exception logs nothing.
                XLog.Log(XLogLevel.Error, exception.ToString());
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Output an error message.
        /// This function always returns false, so can be used in conditional statements
        /// such as `if (someProblem) return XLog.Error("Problem with something")`.
        /// </summary>
        /// <param name="exception">The exception to log and output.</param>
		public static bool Error(Exception exception, string message)
		{
			try
			{
				// The empty catch also absorbs the exception Log throws under ThrowOnError, so
				// this overload never throws either.
				XLog.Log(XLogLevel.Error, $"{message}\n{exception}");
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Output an internal error message.
		/// This function always returns false, so can be used in conditional statements
		/// such as `if (someProblem) return XLog.InternalError("Problem with something")`.
		/// </summary>
		/// <param name="exception">The exception to log and output.</param>
        public static bool InternalError(Exception exception)
        {
            // Unlike Error(Exception), there is no catch here, so this does throw under
            // ThrowOnError.
            XLog.Log(XLogLevel.InternalError, exception.ToString());
            return false;
        }

        /// <summary>
        /// Output an internal error message.
        /// This function always returns false, so can be used in conditional statements
        /// such as `if (someProblem) return XLog.InternalError("Problem with something")`.
        /// </summary>
        /// <param name="message">The log message to output.</param>
        public static bool InternalError(string message)
        {
            XLog.Log(XLogLevel.InternalError, message);
            return false;
        }

        #endregion

        #region Assertion Helper Methods

        /// <summary>
        /// If passed parameter is false, logs an internal error.
        /// </summary>
        /// <param name="value">Boolean value to check.</param>
        public static bool Assert(this bool value,
            [CallerMemberName] string callerMethodName = null,
            [CallerMemberName] string callerTopLevelMethodName = null)
        {
            if (!value)
            {
                // Both parameters default to CallerMemberName, so they are equal unless a caller
                // passes them explicitly, as LogFileName does.
                if (callerMethodName == callerTopLevelMethodName)
                {
                    XLog.Log(XLogLevel.InternalError, "AssertionFailure in " +
                        callerMethodName + GetStackTraceLines()
                        );
                }
                else
                {
					XLog.Log(XLogLevel.InternalError,
						$"AssertionFailure in " +
						$"{callerTopLevelMethodName}: " +
						$"{callerMethodName}" + GetStackTraceLines()
					);
				}
            }
            return value;
        }

        private static string GetStackTraceLines(int skipFrames=2, bool fNeedFileInfo=false)
        {
            try
            {
                // Skipping 2 frames drops this method and the logging method, so the trace begins
                // at their caller.
                StackTrace stackTrace = new StackTrace(skipFrames, fNeedFileInfo);
                return "\n" + stackTrace.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static bool AssertNotNull([NotNullWhen(true)] this object value, [CallerArgumentExpression(nameof(value))] string valueText = null,
            [CallerMemberName] string callerTopLevelMethodName = null)
        {
            if (value == null)
            {
                XLog.Log(XLogLevel.InternalError,
                   $"AssertionFailure in {callerTopLevelMethodName}: " +
                   $"NotNull: '{valueText}'" + GetStackTraceLines()
               );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs an internal error for a value that a switch or check did not expect.
        /// </summary>
        public static void AssertUnhandledValue(object value,
            [CallerMemberName] string callerTopLevelMethodName = null)
        {
            XLog.Log(XLogLevel.InternalError,
               $"AssertionFailure in {callerTopLevelMethodName}: " +
               $"UnhandledValue: '{value}'" + GetStackTraceLines()
           );
        }

        public static bool AssertArgumentNotNull([NotNullWhen(true)] object value, [CallerArgumentExpression(nameof(value))] string valueText = null,
            [CallerMemberName] string callerTopLevelMethodName = null)
        {
            if (value == null)
            {
                XLog.Log(XLogLevel.InternalError,
                   $"AssertionFailure in {callerTopLevelMethodName}: " +
                   $"ArgumentNotNull: '{valueText}'" + GetStackTraceLines()
               );
                return false;
            }
            return true;
        }

        /// <summary>
        /// If AssertEqual (for objects), logs an internal error.
        /// </summary>
        /// <param name="valueActual">Actual value.</param>
        /// <param name="valueExpected">Expected value.</param>
        public static bool AssertEqual(object valueActual, object valueExpected, string nameText,
            [CallerMemberName] string callerTopLevelMethodName = null)
        {
            // Values are compared by their string form, so 1 and "1" differ (strings are quoted),
            // while 1 and 1L are equal.
            string actual = ValueToString(valueActual);
            string expected = ValueToString(valueExpected);
            if (actual != expected)
            {
                XLog.Log(XLogLevel.InternalError,
                   $"AssertionFailure in {callerTopLevelMethodName}: " +
                   $"{nameText}\n" +
                   $"  Actual:   {actual}\n" +
                   $"  Expected: {expected}"
               + GetStackTraceLines()
               );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assert that the current code is running on the UI thread.
        /// </summary>
        /// <returns></returns>
        public static bool AssertOnUIThread([CallerMemberName] string callerTopLevelMethodName = null)
        {
            if (!XObject.OnUIThread)
            {
                XLog.Log(XLogLevel.InternalError,
                   $"AssertionFailure in {callerTopLevelMethodName}: " +
                   $"Must run on UI Thread." + GetStackTraceLines()
               );
                return false;
            }
            return true;
        }

		/// <summary>
		/// Assert that the current code is not running on the UI thread.
		/// </summary>
		/// <returns></returns>
		public static bool AssertNotOnUIThread([CallerMemberName] string callerTopLevelMethodName = null)
		{
			if (XObject.OnUIThread)
			{
				XLog.Log(XLogLevel.InternalError,
				   $"AssertionFailure in {callerTopLevelMethodName}: " +
				   $"Must not run on UI Thread." + GetStackTraceLines()
			   );
				return false;
			}
			return true;
		}

		private static string ValueToString(object value)
        {
            if (value == null)
                return "(null)";
            if (value is string)
                return "'" + value.ToString() + "'";
            return value.ToString();
        }

        #endregion

        #region Debugging Helpers

        /// <summary>
        /// Log a not supported message.
        /// 
        /// This is an operation or functionality a platform does not provide, often due at present
        /// because required platform code hasn't been written to enable the capability.
        /// </summary>
        public static void NotSupported(string message)
        {
            XLog.Log(XLogLevel.Error, "Not supported: " + message);
        }

        public static void NotSupported(object instance, string methodNameOrMessage)
        {
            // This overload logs a warning, while the string-only overload logs an error.
            XLog.Warning((instance == null ?
                "" :
                instance.GetType().Name + ".") +
                methodNameOrMessage + "() is not supported."
                );
        }

        #endregion

        #region Log To File

        private static string? _logFileName = null;
        private static object _lockFileName = new object();
        private static bool _inLogFileName = false;

        private static bool _writeSessionHeader = true;

        public static bool LogFileEnabled = false;
        public static bool ClearLogFileOnStart = true;
        public static bool LogFilePrefixTime = false;
        public static bool LogFilePrefixTimeAndInterval = false;

        public static string? LogFileName
        {
            get
            {
                try
                {
                    // Before a file system exists, this returns the cached name, usually null,
                    // without creating anything.
                    if (XPlatform.FileSystem == null)
                    {
                        return _logFileName;
                    }

                    lock (_lockFileName)
                    {
                        if (_logFileName == null)
                        {
                            // This guards against re-entry: Error inside this block can log to
                            // file and come back here. The nested call then gets the current name.
                            if (!Assert(!_inLogFileName, "!_inLogFileName", "LogFileName"))
                            {
                                return _logFileName;
                            }
                            _inLogFileName = true;
                            try
                            {
                                string appShortName = XPlatform.AppShortName;
                                // An empty app name leaves the name null, so the next access tries
                                // again.
                                if (!string.IsNullOrEmpty(appShortName))
                                {
                                    if (!System.IO.Directory.Exists(XPlatform.FileSystem.PublicAppStoragePath))
                                    {
                                        System.IO.Directory.CreateDirectory(XPlatform.FileSystem.PublicAppStoragePath);
                                    }
                                    _logFileName = System.IO.Path.Combine(XPlatform.FileSystem.PublicAppStoragePath, appShortName + ".log");
                                    _writeSessionHeader = true;

                                    // Clearing happens only when the name is first resolved, which
                                    // is once per process because Reset does not clear
                                    // _logFileName.
                                    if (ClearLogFileOnStart && System.IO.File.Exists(_logFileName))
                                    {
                                        System.IO.File.WriteAllText(_logFileName, "");
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Error(e);
                            }
                            finally
                            {
                                _inLogFileName = false;
                            }
                        }
                    }
                    return _logFileName;
                }
                catch
                {
                    return null;
                }
            }
        }

        private static bool _inLogToFile = false;
        private static object _lockLogFile = new object();

        /// <summary>
        /// Log a message (and newline) to the log file.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public static void LogToFile(XLogLevel level, string message)
		{
            // Callers must check LogFileEnabled first. Otherwise an InternalError is logged, and
            // with the file disabled that does not come back here.
            if (!Assert(LogFileEnabled, "LogFileEnabled", "LogToFile"))
            {
                return;
            }

            lock (_lockLogFile)
            {
                // The lock is reentrant on the same thread, for example through Error inside
                // LogFileName. This flag drops such nested writes.
                if (_inLogToFile)
                {
                    return;
                }
                _inLogToFile = true;

                string? fileName = null;
                try
                {
                    fileName = LogFileName;
                    if (fileName == null)
                    {
                        return;
                    }

                    // The session header is written once, before the first message to the file.
                    if (_writeSessionHeader)
                    {
                        WriteLine(XLogLevel.Debug, "LogToFile: " + fileName);
                        _writeSessionHeader = false;
                        DateTime d = DateTime.Now;
                        var x = new System.Text.StringBuilder();
                        x.AppendLine("--------------------------------------------------");
                        x.AppendLine(XUtils.ToYMD(d, "-") + " " + XUtils.ToHMSString(d) + ": " + "Started logging to file: " + fileName);
                        XFile.WriteAllText(fileName, x.ToString(), true);
                        WriteLine(XLogLevel.Debug, x.ToString());
                    }

                    if (LogFilePrefixTimeAndInterval)
                    {
                        var now = DateTime.Now;
                        var timeDifference = now - _prevLogTime;
                        _prevLogTime = now;
                        // The first call measures from DateTime.MinValue, which gives a value
                        // outside 0 to 9999. Seven spaces then keep the same width as, for
                        // example, "(  37) ".
                        int milliseconds = (int)Math.Round(timeDifference.TotalMilliseconds);
                        string messageSuffix = milliseconds >= 0 && milliseconds <= 9999 ? $"({milliseconds,4}) " : "       ";
                        message = now.ToString("HH:mm:ss.fff ") + messageSuffix + message;
                    }
                    else if (LogFilePrefixTime)
                    {
						message = DateTime.Now.ToString("HH:mm:ss.fff ") + message;
                    }

					XFile.WriteAllText(fileName, message + "\n", true);
                }
                catch (Exception e)
                {
                    // Logging is disabled first so the Error call below does not try to write to
                    // the file again.
                    LogFileEnabled = false;
                    Error(e, "Failed to log to file: " + fileName);
                    return;
                }
                finally
                {
                    _inLogToFile = false;
                }
            }
		}

		#endregion

		#region Stopwatches with Elapsed Time (with .NET Stopwatch)

		private static DateTime _prevLogTime = DateTime.MinValue;

		// Use to optimise code and look for bottle-necks, etc.
		private static Dictionary<string, Stopwatch> _stopwatch = new Dictionary<string, Stopwatch>();
		private static Dictionary<string, long> _stopwatchTotalTicks = new Dictionary<string, long>();
		private static Dictionary<string, long> _stopwatchCount = new Dictionary<string, long>();
		private static Dictionary<string, long> _stopwatchMin = new Dictionary<string, long>();
		private static Dictionary<string, long> _stopwatchMax = new Dictionary<string, long>();

		public static bool StopwatchEnabled = false;
        public static bool StopwatchMessagesEnabled = false; // messages with each start/stop call?
        /// <summary>
        /// Number of stopwatch ticks per millisecond.
        /// </summary>
        public static readonly long StopwatchTicksPerMillisecond = (long)(10000d * Stopwatch.Frequency / 1e+07);

        #endregion
    }

    public class XLogEventArgs : EventArgs
    {
        public readonly XLogLevel LogLevel;
        public readonly string Message;
        public readonly string? Category;

        public XLogEventArgs(XLogLevel logLevel, string message, string? category)
        {
            LogLevel = logLevel;
            Message = message;
            Category = category;
        }

        public bool HasCategory
        {
            // A whitespace-only category counts as no category.
            get { return !string.IsNullOrWhiteSpace(Category); }
        }
    }
}
