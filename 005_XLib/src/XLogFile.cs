/*
 * Writes log messages raised through XLog's LogEvent to a text file, one file per day or a single
 * file. The constructor subscribes to the event. Each event goes through Write(level, message),
 * which drops levels below MinimumLogLevel and handles the change of day. On a new day it marks
 * the next write as the first and queues DeleteOldDatedLogFiles on a background thread. It then
 * adds a level prefix and passes the line to Write(string), which appends it under a static lock.
 * Dispose detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

#nullable enable

namespace XLib; 
      
public class XLogFile 
{
   private string        _path;
   private string        _fileBasename;
   /// <summary>
   /// _lock and _busy are static, so every instance shares one lock and one busy state. _fileDate
   /// holds the day of the last rotation check and is MinValue until the first write.
   /// </summary>
   private DateTime      _fileDate = DateTime.MinValue;   private static object _lock = new object();
   private static bool   _busy = false;
   private int           _keepLogFiles = 5;
   private int           _maxDaysToKeepLogFiles = 365;
   private XSafeFlag     _flagDeletingFiles = new XSafeFlag();
   
   /// <summary>
   /// Passing null for path and basename makes the other constructor fall back to the platform
   /// storage path and the app short name.
   /// </summary>
   public XLogFile(XLogLevel logLevel = XLogLevel.Info) : this(null, null, logLevel) 
   {
   }
   
   public XLogFile(string? path, string? basename, XLogLevel logLevel = XLogLevel.Info) 
   {
      _path = path ?? XPlatform.FileSystem.PublicAppStoragePath;
      _fileBasename = basename ?? XPlatform.AppShortName;
      FirstWrite = true;
      MinimumLogLevel  = logLevel;
      PrefixDateTime   = true;
      SingleLogFile    = false;
      ClearLogFileOnStart = false;
      
      XLog.Assert(!string.IsNullOrWhiteSpace(_fileBasename), "XLogFile: _fileBasename is empty!", ".ctor");
      
      // From here on this instance receives every XLog event until Dispose removes the handler.
      XLog.LogEvent += XLog_LogEvent;
   }
   
   public bool FirstWrite            { get; set; }
   public XLogLevel MinimumLogLevel  { get; set; }
   public bool PrefixDateTime        { get; set; }
   public int MaxLogFiles            => _keepLogFiles;
   public int MaxDaysToKeepLogFiles  
   {
      get => _maxDaysToKeepLogFiles; 
      set 
      {
         // Values below 1 fail the assert and return early, so the previous value is kept.
         if (!XLog.Assert(value >= 1, "MaxDaysToKeepLogFiles must be at least 1", nameof(MaxDaysToKeepLogFiles)))
            return;
         if (_maxDaysToKeepLogFiles != value)
            _maxDaysToKeepLogFiles = value;
      }
   }
   public bool SingleLogFile         { get; set; }
   public bool ClearLogFileOnStart   { get; set; }
   
   protected virtual void XLog_LogEvent(object? sender, XLogEventArgs e) 
   {
      Write(e.LogLevel, e.Message);
   }
   
   protected void Write(XLogLevel logLevel, string message) 
   {
      try 
      {
         if (logLevel < MinimumLogLevel)
            return;
         
         // On the first call _fileDate is MinValue, so it becomes today, FirstWrite is set and
         // cleanup is queued. The same happens on the first call after midnight, because today's
         // date is then later than the stored one.
         if (_fileDate == DateTime.MinValue || _fileDate < DateTime.Now.Date) 
         {
            _fileDate   = DateTime.Now.Date;
            FirstWrite = true;
            XObject.PostToBackgroundThread(
               () => DeleteOldDatedLogFiles());
         }
         // FirstWrite stays true while OnNewLogFile writes the separator, so with
         // ClearLogFileOnStart that write opens the file with Create. Clearing it afterwards makes
         // the later lines append.
         if (FirstWrite) 
         {
            OnNewLogFile();
            FirstWrite = false;
         }
         string s;
         // A Warning "disk low" is written as "WARNING: disk low". Levels below Warning pass
         // through unprefixed.
         if (logLevel >= XLogLevel.Warning)
            s = $"{logLevel.ToString().ToUpper()}: {message}";
         else
            s = message;
         Write(s);
      } catch {         // avoid cascading errors on logging errors
      }
   }
   
   protected virtual void OnNewLogFile() 
   {
      Write("----------------------------------------"); 
   }
   
   protected void Write(string message) 
   {
      lock (_lock) {
         // The lock does not block the thread that already holds it. A re-entrant call on the same
         // thread therefore finds _busy set and drops its message instead of recursing.
         if (_busy)
            return;
         try {
            _busy = true;
            string s = LogFilename();
            FileMode mode = FileMode.Append;
            if (FirstWrite && ClearLogFileOnStart)
               mode = FileMode.Create;
            // The file is opened and closed for every line. FileShare.Read lets other readers open
            // it in the meantime.
            using (var fs = File.Open(s, mode, FileAccess.Write, FileShare.Read))
            using (var sw = new StreamWriter(fs, Encoding.UTF8)) {
               if (PrefixDateTime) {
                  sw.WriteLine("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message);
               } else {
                  sw.WriteLine(message);
               }
            }
         } catch (Exception ex) {
            XLog.WriteLine(XLogLevel.Error, ex.ToString()); // can't call Error as this will go to a handler
         }
         // _busy is reset after the catch, so a failed write does not block later ones.
         _busy = false;
      }
   }
   
   
   public string LogFilename() 
   {
      string s;
      if (SingleLogFile)
         s = $"{_fileBasename}.log";
      else
         s = $"{_fileBasename}.{DateTime.Now.ToString("yyMMdd", CultureInfo.InvariantCulture)}.log";
      return Path.Combine(_path, s);
   }
   
   public static bool GetDateFromLogFilename(string filename, out DateTime date) 
   {
      try {
         string[] arr = Path.GetFileNameWithoutExtension(filename).Split('.');
         // For a file named "app.log" the last segment is "app". ParseExact then throws, so the
         // method returns false with MinValue.
         string s = arr[arr.Length-1];  // might have 'basename.xxx.log' or 'basename.log'
         date = DateTime.ParseExact(s, "yyMMdd", CultureInfo.InvariantCulture);
         return true;
      } catch (Exception) {
         date = DateTime.MinValue;
         return false;
      }
   }
   
   public static int GetLogFileAge(string filename) 
   {
      try {
         if (!GetDateFromLogFilename(filename, out DateTime date))
            return -1;
         // Age is counted in whole calendar days: a file from today is 0 and one from yesterday is
         // 1. A name without a date gives -1.
         TimeSpan timedif = DateTime.Now.Date - date.Date;
         return (int)timedif.TotalDays;
      } catch (Exception) {
         return -1;
      }
   }

   public void DeleteOldDatedLogFiles()
   {
      // If AssignTrue returns false the run is skipped. The finally block resets the flag so a
      // later run can go ahead.
      if (!_flagDeletingFiles.AssignTrue())
         return;
      try 
      {
         int maxLogFiles = MaxLogFiles;
         int maxLogFileAge = MaxDaysToKeepLogFiles;
         string pattern = $"{_fileBasename}.??????.log";
         var list = new List<string>(Directory.GetFiles(_path, pattern));
         // Dates in yyMMdd form sort chronologically, so after Reverse the newest file is at index
         // 0. With 5 kept files, indices 5 and up are deleted, as is any file 365 or more days
         // old. Names that give -1 are never deleted for age.
         list.Sort();
         list.Reverse();
         for (int i=0; i<list.Count; i++) 
         {
            string filename = list[i];
            int age = GetLogFileAge(filename);
            if (i >= maxLogFiles || GetLogFileAge(filename) >= maxLogFileAge) {
               File.Delete(filename);
            }
         }
      } catch (Exception ex) {
         XLog.Error(ex);
      }
      finally {
         _flagDeletingFiles.AssignFalse();
      }
   }

   /// <summary>
   /// Only the event handler is released, because no file handle stays open between writes.
   /// </summary>
   public virtual void Dispose()
   {
      XLog.LogEvent -= XLog_LogEvent;
   }
}
