/*
 * An unbounded queue. Enqueue posts into a BufferBlock, and enumeration awaits one item at a time
 * until the token is cancelled. The semaphore admits a single active enumerator; a second waits
 * until the first is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace XLib.Threading;

public class AsyncQueue<T> : IAsyncEnumerable<T>
{
    public void Enqueue(T value)
    {
        DataflowBlock.Post(_bufferBlock, value);
    }

    public async IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken token = default)
    {
        // In an async iterator this runs on the first MoveNextAsync, and the finally runs on
        // disposal.
        await _enumerationSemaphore.WaitAsync();
        try
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();
                yield return await _bufferBlock.ReceiveAsync(token);
            }
        }
        finally { _=_enumerationSemaphore.Release(); }
    }

    private readonly SemaphoreSlim _enumerationSemaphore = new SemaphoreSlim(1);
    private readonly BufferBlock<T> _bufferBlock = new BufferBlock<T>();
}
