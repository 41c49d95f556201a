/*
 * Forces garbage collections on a timer, created lazily and shared under one lock. StartCollecting
 * arms the timer every 3000 ms and sets how many collections to run. Each tick runs one GC.Collect
 * outside the lock and lowers the count. The first tick that finds the count at zero, or
 * collecting disabled, calls StopCollecting, which disarms the timer.
 */
using System;
using System.Threading;

namespace XLib;

public static class XMem 
{
   
   static int _collectingIntervalMillis = 3000;
   /// <summary>
   /// The desired minumim number of GC.Collect calls to run every time automatic memory collection is enabled.
   /// A GC may happen sooner if memory is needed.
   /// </summary>
   public static int CollectingMinCollects = 1;
   
   // static fields
   static object _timerCollectLock = new object();
   static string? _lastCalledBy = null;
   static bool _enableCollecting = false;
   static bool _collecting = false;
   static int _numCollectionsToRun = 0;
   static int _numCollectionsRan = 0;
   static Timer? _timerCollect;

   public static void StartCollecting(string lastCalledBy)
   {
      lock (_timerCollectLock) {
         // While a tick is running GC.Collect, a start request is ignored entirely and does not
         // refresh the count.
         if (_collecting)
            return;
         _lastCalledBy = lastCalledBy;
         
         // The timer is rearmed only when collecting was off. If it is already on, only the count
         // is reset. With CollectingMinCollects at 1, the first tick collects and the next tick
         // stops.
         if (!_enableCollecting) {
            _enableCollecting = true;
            _numCollectionsRan = 0;
            TimerCollect.Change(_collectingIntervalMillis, _collectingIntervalMillis);
         }
         _numCollectionsToRun = CollectingMinCollects;
      }
   }
   
   public static void StopCollecting() 
   {
      lock (_timerCollectLock) {
         _lastCalledBy = null;
         _enableCollecting = false;
         _numCollectionsToRun = 0;
         TimerCollect.Change(Timeout.Infinite, Timeout.Infinite);
      }
   }
   
   static Timer TimerCollect 
   {
      get {
         // The double check avoids taking the lock once the timer exists. The timer is created
         // unarmed, with Infinite due time and period.
         if (_timerCollect != null)
            return _timerCollect;
         lock (_timerCollectLock) {
            if (_timerCollect != null)
               return _timerCollect;
            
            _timerCollect = new Timer(OnTimerCollect, null, Timeout.Infinite, Timeout.Infinite);
            return _timerCollect;
         }
      }
   }
   
   static void OnTimerCollect(object? state) 
   {
      lock (_timerCollectLock) {
         if (!_enableCollecting || _numCollectionsToRun <= 0) {
            // StopCollecting takes the same lock again, which the holding thread is allowed to do.
            StopCollecting();
            return;
         }
         if (_collecting)  // if still collecting from an earlier call, just return
            return;
         _collecting = true;
         _numCollectionsToRun--;
         _numCollectionsRan++;
      }
      try 
      {
         // The collection runs outside the lock, so Start and Stop callers do not wait for it.
         GC.Collect();
      } catch (Exception ex) 
      {
         XLog.Error(ex);
      }
      finally {
         lock (_timerCollectLock) {
            _collecting = false;
         }
      }
   }
}
