using System.Diagnostics;
using System.Reactive.Disposables;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// Runs one task at a time on a timer. The task returns the delay before its next run, or null
/// for no further run. A later <see cref="Schedule"/> replaces the pending one.
/// </summary>
public sealed class AsyncTaskScheduler
{
    private static readonly AsyncLocal<AsyncTaskScheduler?> Running = new();

    private readonly Func<CancellationToken, Task<TimeSpan?>> _task;
    private readonly SemaphoreSlim _runLock = new(1, 1);
    private readonly CancellationTokenSource _stopSource = new();
    private readonly object _sync = new();
    private Timer? _timer;
    private Task _run = Task.CompletedTask;
    private bool _stopped;

    public AsyncTaskScheduler(Func<CancellationToken, Task<TimeSpan?>> task)
    {
        _task = task;
    }

    public void Schedule(TimeSpan delay)
    {
        lock (_sync)
        {
            if (_stopped) return;
            _timer?.Dispose();
            // The runs don't take the caller's ambient context (its user, tenant, settings scopes).
            using (ExecutionContext.SuppressFlow())
                _timer = new Timer(_ => Start(), null, delay, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// No run starts until the returned handle is disposed; a run already going on is waited for.
    /// </summary>
    public async Task<IDisposable> PauseAsync()
    {
        await _runLock.WaitAsync().ConfigureAwait(false);
        return Disposable.Create(() => _runLock.Release());
    }

    /// <summary>
    /// Cancels the running task and waits for it, except when called from that task itself.
    /// </summary>
    public async Task StopAsync()
    {
        Task run;
        lock (_sync)
        {
            _stopped = true;
            _timer?.Dispose();
            run = _run;
        }
        await _stopSource.CancelAsync().ConfigureAwait(false);
        if (Running.Value != this) await run.ConfigureAwait(false);
    }

    private void Start()
    {
        lock (_sync)
        {
            if (_stopped) return;
            var previous = _run;
            _run = Task.Run(async () =>
            {
                await previous.ConfigureAwait(false);
                await RunAsync().ConfigureAwait(false);
            });
        }
    }

    private async Task RunAsync()
    {
        TimeSpan? next = null;
        try
        {
            await _runLock.WaitAsync(_stopSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        try
        {
            Running.Value = this;
            next = await _task(_stopSource.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The task handles its own errors; one that escapes ends the schedule, not the process.
            Trace.TraceError($"Scheduled task failed: {ex}");
        }
        finally
        {
            Running.Value = null;
            _runLock.Release();
        }

        if (next is { } delay) Schedule(delay);
    }
}
