/*
 * A non-blocking try-lock over an event that starts unlocked. TryLock checks and resets under a
 * monitor, so only one concurrent caller gets true. Others can await WaitForUnlockAsync and try
 * again.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace XLib.Threading;

public class XAsyncLock
{
    AsyncManualResetEvent _asyncManualResetEvent;
    object _lock = new object();

    public XAsyncLock()
    {
        // Starts set, which means unlocked; false stops awaiters from running inline when Unlock
        // sets the event.
        _asyncManualResetEvent = new AsyncManualResetEvent(true, false);
    }

    public bool IsLocked => _asyncManualResetEvent.IsLocked();
    public bool IsUnlocked => _asyncManualResetEvent.IsUnlocked();

    public void Unlock()
    {
        lock (_lock) _asyncManualResetEvent.Unlock();
    }

    public bool TryLock()
    {
        lock (_lock)
        {
            if (_asyncManualResetEvent.IsLocked())
                return false;
            _asyncManualResetEvent.Lock();
            return true;
        }
    }

    public Task WaitForUnlockAsync() => _asyncManualResetEvent.WaitAsync();
}
