/*
 * Wraps a supplied activity-fetching delegate so that calls with a cache id can be answered from a
 * cache, while calls without one always go straight to the delegate. The cache is created per
 * instance. Each public call, and each real fetch inside it, is timed with its own profiler task,
 * so cache hits show up without the inner fetch timing.
 */
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Reporting.Activities;

public class ActivityReaderWithCaching<T>
{
    public delegate Task<T> GetActivitiesAsyncDelegate(Timeline timeline, DateTimeSeconds fromTime, DateTimeSeconds toTime, CancellationToken cancellationToken);

    private readonly GetActivitiesAsyncDelegate _getActivitiesAsync;
    private readonly ActivityReaderCache<T> _cache = new();

    public ActivityReaderWithCaching(GetActivitiesAsyncDelegate getActivitiesAsync)
    {
        _getActivitiesAsync = getActivitiesAsync;
    }

    public async Task<T> GetActivitiesAsync(
        Timeline timeline,
        DateTimeSeconds fromTime,
        DateTimeSeconds toTime,
        string? cacheId = null,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task($"{nameof(ActivityReaderWithCaching<T>)}.{nameof(GetActivitiesAsync)}");

        // The local function captures all arguments, which lets the same fetch run directly or be
        // handed to the cache as the factory for a missing entry.
        async Task<T> DoGetActivitiesAsync()
        {
            using var __ = Profiler.Task($"{nameof(ActivityReaderWithCaching<T>)}.{nameof(DoGetActivitiesAsync)}");
            return await _getActivitiesAsync(timeline, fromTime, toTime, cancellationToken).ConfigureAwait(false);
        }

        // A null cache id skips the cache entirely, so every such call runs the delegate again.
        if (cacheId == null)
            return await DoGetActivitiesAsync().ConfigureAwait(false);

        // The key is built from the timeline key, both range ends and the cache id, so the same
        // range under another cache id is looked up separately.
        var key = ActivityReaderCacheKey.Format(timeline.TimelineKey, fromTime, toTime, cacheId);
        return await _cache.GetAsync(key, DoGetActivitiesAsync, cancellationToken).ConfigureAwait(false);
    }
}
