/*
 * Runs a caller-supplied collection callback after a delay, repeating until the callback returns
 * true. EnsureStarted, guarded by the same lock, starts the loop only when none is pending.
 */
namespace Oblatix.CyveTor.Server.Reporting.Activities;

public class ActivityReaderCacheGarbageCollector
{
    private readonly TimeSpan _delay;
    private readonly Func<bool> _collectGarbage;
    private readonly object _syncRoot = new();
    private Task? _garbageCollectorTask;

    public ActivityReaderCacheGarbageCollector(Func<bool> collectGarbage, TimeSpan delay)
    {
        _collectGarbage = collectGarbage;
        _delay = delay;
    }

    public void EnsureStarted()
    {
        lock (_syncRoot)
        {
            if (_garbageCollectorTask == null)
            {
                _garbageCollectorTask = StartWithDelay();
            }
        }
    }

    private async Task StartWithDelay()
    {
        await Task.Delay(_delay).ConfigureAwait(false);
        lock (_syncRoot)
        {
            var wasGarbageCollected = _collectGarbage();
            // Clearing the task under the lock lets the next EnsureStarted call begin a new loop
            // once nothing is left.
            _garbageCollectorTask = wasGarbageCollected ? null : StartWithDelay();
        }
    }
}
