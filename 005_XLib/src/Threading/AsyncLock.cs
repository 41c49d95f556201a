/*
 * A reentrant lock that blocks the calling thread. Each Lock call gives the current async flow a
 * fresh id through an AsyncLocal and keeps the flow's previous id. Ownership is granted when the
 * lock is free, or when the caller's previous id matches the current owner. That is how a nested
 * Lock from the owning flow gets back in. The _reentrancy semaphore guards the shared owner
 * fields, and _retry wakes a waiting flow once the last holder disposes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace XLib.Threading;

/// <summary>A reentrant async lock using AsyncLocal to track ownership.</summary>
public class AsyncLock
    {
        /// <summary>
        /// Id of the innermost holder, or 0 when free; each nested entry replaces it and Dispose
        /// restores the previous one.
        /// </summary>
        long _owningId;
        int _owningThreadId;
        /// <summary>
        /// Undisposed entries; the lock is free only when this returns to zero.
        /// </summary>
        int _reentrances;

        /// <summary>
        /// Interlocked.Increment hands out ids from 1 upward, so 0 can mean no owner.
        /// </summary>
        static long AsyncStackCounter = 0;
        static readonly AsyncLocal<long> _asyncId = new AsyncLocal<long>();
        readonly SemaphoreSlim _reentrancy = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Starts at 0, so waiters block until a final Dispose releases it.
        /// </summary>
        readonly SemaphoreSlim _retry = new SemaphoreSlim(0, 1);

        static long AsyncId => _asyncId.Value;
        static int ThreadId => Thread.CurrentThread.ManagedThreadId;

        public IDisposable Lock()
        {
            // The caller's id is captured before it is replaced, because entry is checked against
            // it and Dispose restores it.
            var inner = new InnerLock(this, _asyncId.Value, ThreadId);
            // Lock is not async, so this new id stays in the caller's flow and reaches anything it
            // calls or awaits while holding the lock.
            _asyncId.Value = Interlocked.Increment(ref AsyncStackCounter);
            return inner.ObtainLock();
        }

        readonly struct InnerLock : IDisposable
        {
            readonly AsyncLock _parent;
            readonly long _oldId;
            readonly int _oldThreadId;

            internal InnerLock(AsyncLock parent, long oldId, int oldThreadId)
            {
                _parent = parent;
                _oldId = oldId;
                _oldThreadId = oldThreadId;
            }

            internal IDisposable ObtainLock()
            {
                // A wake-up does not guarantee entry, so the loop re-checks before returning.
                while (!TryEnter())
                {
                    _parent._retry.Wait();
                }

                return this;
            }

            bool TryEnter()
            {
                // On an outer entry, the finally in InnerTryEnter gives this back whether entry
                // succeeds or fails.
                _parent._reentrancy.Wait();
                return InnerTryEnter(true);
            }

            bool InnerTryEnter(bool outerEntry = false)
            {
                var entered = false;
                try
                {
                    if (outerEntry)
                    {
                        // Outer entry: the owning flow may enter again; any other flow gets
                        // false and retries.
                        if (_parent._owningId != 0 && _parent._owningId != _oldId)
                            return false;

                        _parent._owningThreadId = ThreadId;
                        _parent._owningId = AsyncId;
                    }
                    else
                    {
                        if (_parent._owningId == 0)
                            _parent._owningId = AsyncId;
                        else if (_parent._owningId != _oldId)
                            return false;

                        _parent._owningId = AsyncId;
                    }

                    // Example: a flow with id 0 locks and becomes id 1, the owner, with count 1. A
                    // nested lock sees old id 1 matching the owner, becomes id 2, and sets the
                    // count to 2.
                    Interlocked.Increment(ref _parent._reentrances);

                    return entered = true;
                }
                finally
                {
                    if (!entered || outerEntry)
                        _parent._reentrancy.Release();
                }
            }

            public void Dispose()
            {
                var parent = _parent;
                var oldId = _oldId;
                var oldThreadId = _oldThreadId;
                // The flow gets its caller's id back and the release completes before Dispose returns.
                _asyncId.Value = oldId;
                parent._reentrancy.Wait();
                try
                {
                    Interlocked.Decrement(ref parent._reentrances);
                    // Hands ownership back to the enclosing level, whose flow id is oldId.
                    parent._owningId = oldId;
                    parent._owningThreadId = oldThreadId;

                    if (parent._reentrances == 0)
                    {
                        parent._owningId = 0;
                        parent._owningThreadId = 0;

                        // Checking the count keeps Release within the maximum of 1; releasing past
                        // it would throw SemaphoreFullException.
                        if (parent._retry.CurrentCount == 0)
                            parent._retry.Release();
                    }
                }
                finally { parent._reentrancy.Release(); }
            }
        }
    }
