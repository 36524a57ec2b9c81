/*
 * Races a task against a delay of the given length and throws OperationCanceledException if the
 * delay finishes first. Canceling the caller's token cancels the delay, so the delay also wins in
 * that case. When the task wins, the delay is canceled to stop its timer. The task is then
 * awaited, so its result or exception reaches the caller.
 */
namespace Velletec.MemoryCache.Client.Extensions;

internal static class TaskExtensions
{
    public static async Task TimeoutAfter(this Task task, TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        using var cts = cancellationToken != default ?
            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) :
            new CancellationTokenSource();

        var delayTask = Task.Delay(timeout, cts.Token);

        if (await Task.WhenAny(task, delayTask) == delayTask)
            throw new OperationCanceledException();

        cts.Cancel();

        await task;
    }

    public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        using var cts = cancellationToken != default ?
            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken) :
            new CancellationTokenSource();

        var delayTask = Task.Delay(timeout, cts.Token);

        if (await Task.WhenAny(task, delayTask).ConfigureAwait(false) == delayTask)
            throw new OperationCanceledException();

        cts.Cancel();

        return await task;
    }
}
