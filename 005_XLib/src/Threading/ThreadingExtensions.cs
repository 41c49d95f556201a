/*
 * Lock wording over AsyncManualResetEvent. A set event counts as unlocked and a reset one as
 * locked, so Lock resets it and Unlock sets it, which releases awaiters of WaitAsync.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Threading;

namespace XLib.Threading;

public static class ThreadingExtensions
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsLocked(this AsyncManualResetEvent are) => !are.IsSet;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsUnlocked(this AsyncManualResetEvent are) => are.IsSet;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Lock(this AsyncManualResetEvent are) => are.Reset();
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Unlock(this AsyncManualResetEvent are) => are.Set();
}
