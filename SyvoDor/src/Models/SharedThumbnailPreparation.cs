/*
 * Runs an expensive preparation at most once per key while it is in flight, and lets every
 * concurrent caller for that key share one result. Each preparation receives a task that completes
 * once any caller asks for it in the foreground or Promote is called. The preparation can await
 * that task to defer background work. Entries are removed when their preparation finishes, so a
 * later request starts a new run.
 */
namespace SyvoDor.Models;

public sealed class SharedThumbnailPreparation<T> where T : class
{
    readonly object _gate = new();
    readonly Dictionary<string, Work> _running = new();

    sealed class Work
    {
        public TaskCompletionSource Promoted { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public TaskCompletionSource<T> Result { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public int Count
    {
        get { lock (_gate) return _running.Count; }
    }

    public Task<T> GetAsync(string key, bool foreground, Func<Task, Task<T>> prepare, CancellationToken callerToken)
    {
        callerToken.ThrowIfCancellationRequested();
        bool started;
        Work work;
        lock (_gate)
        {
            started = !_running.TryGetValue(key, out work!);
            if (started)
            {
                work = new Work();
                _running.Add(key, work);
            }
        }
        if (foreground) work.Promoted.TrySetResult();
        if (started) _ = Task.Run(() => RunAsync(key, work, prepare));
        if (!callerToken.CanBeCanceled) return work.Result.Task;
        // Cancelling the caller's token ends only this caller's wait; the shared preparation keeps
        // running for the other callers.
        return work.Result.Task.WaitAsync(callerToken);
    }

    public void Promote(string key)
    {
        lock (_gate) if (_running.TryGetValue(key, out var work)) work.Promoted.TrySetResult();
    }

    async Task RunAsync(string key, Work work, Func<Task, Task<T>> prepare)
    {
        T? result = null;
        Exception? error = null;
        try { result = await prepare(work.Promoted.Task).ConfigureAwait(false); }
        catch (Exception exception) { error = exception; }
        finally { lock (_gate) if (_running.TryGetValue(key, out var current) && ReferenceEquals(current, work)) _running.Remove(key); }
        if (error is null) work.Result.TrySetResult(result!);
        else { work.Result.TrySetException(error); _ = work.Result.Task.Exception; }
    }
}
