/*
 * A completion source whose continuations run asynchronously unless synchronous ones are
 * requested. AdjustFlags sets or clears RunContinuationsAsynchronously before the base constructor
 * runs. EmptyStruct is a fieldless struct whose Instance is its default value.
 */
using System.Threading.Tasks;

namespace XLib.Threading;

internal readonly struct EmptyStruct
{
    internal static EmptyStruct Instance => default;
}

internal class TaskCompletionSourceWithoutInlining<T> : TaskCompletionSource<T>
{
    private readonly Task<T> exposedTask;

    internal TaskCompletionSourceWithoutInlining(bool useSynchronousContinuations, TaskCreationOptions creationOptions = default, object? stateForTask = null) :
        base(stateForTask, AdjustFlags(creationOptions, useSynchronousContinuations))
    {
        exposedTask = base.Task;
    }

    internal new Task<T> Task => !base.Task.IsCompleted ? exposedTask : base.Task;

    /// <summary>
    /// Example: None with false becomes RunContinuationsAsynchronously; with true, that flag is
    /// removed and the other flags are kept.
    /// </summary>
    private static TaskCreationOptions AdjustFlags(TaskCreationOptions flags, bool useSynchronousContinuations) =>
        useSynchronousContinuations ? flags & ~TaskCreationOptions.RunContinuationsAsynchronously :
                                      flags | TaskCreationOptions.RunContinuationsAsynchronously;
}
