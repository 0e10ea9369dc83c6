using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using System.Runtime.ExceptionServices;

namespace Oblatix.CyveTor.Server.Reporting.Activities;

/// <summary>
/// Caches one result or failure per key. Concurrent callers with the same key wait on a per-key
/// lock, so getAsync runs once per key until the entry expires.
/// </summary>
public class ActivityReaderCache<T>
{
    private readonly LruCache<string, object> _cache;
    private readonly AsyncLockWithKey _cacheKeyLock = new(true);
    private readonly ActivityReaderCacheGarbageCollector _garbageCollector;

    public ActivityReaderCache()
    {
        var expireAfterAccessDelay = TimeSpan.FromSeconds(10);
        _cache = new LruCache<string, object>(expireAfterAccessDelay: expireAfterAccessDelay);

        // N.B. we must collect garbage, but if we collect on every request then that's pretty much the same as not having any cache,
        // because the request happens before the garbage collection and removal. So, we ensure garbage collection is only run some time
        // after the last request has been made.
        _garbageCollector = new ActivityReaderCacheGarbageCollector(() =>
        {
            _cache.CollectGarbage();
            return _cache.Count == 0;
        }, expireAfterAccessDelay);
    }

    public async Task<T> GetAsync(string cacheKey, Func<Task<T>> getAsync, CancellationToken cancellationToken = default)
    {
        using var _ = await _cacheKeyLock.LockAsync(cacheKey, cancellationToken).ConfigureAwait(false);

        // The lookup and the add happen under the same key lock, so a second caller always sees
        // the first caller's result.
        if (!_cache.TryGetValue(cacheKey, out var result))
        {
            try
            {
                result = await getAsync().ConfigureAwait(false);
                if (result == null)
                {
                    throw new InvalidOperationException("Cannot store null value");
                }
            }
            catch (Exception e)
            {
                // Failures are cached as well, so callers within the expiry window get the same
                // exception rethrown with its original stack, not a new attempt.
                result = ExceptionDispatchInfo.Capture(e);
            }

            _cache.Add(cacheKey, result);
        }

        // Called on hits too, so collection restarts after an idle period.
        _garbageCollector.EnsureStarted();

        if (result is ExceptionDispatchInfo exceptionDispatchInfo)
        {
            exceptionDispatchInfo.Throw();
        }

        return (T)result;
    }
}
