using System.Reactive.Disposables;

namespace Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
/// One awaitable lock per key, serialising callers of the same key in this process. With checked
/// locking a key's lock is dropped once nobody holds or waits for it.
/// </summary>
public sealed class AsyncLockWithKey(bool useCheckedLocking)
{
    private readonly Dictionary<string, (AsyncLock Lock, int Users)> _locks = new();

    public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken = default)
    {
        AsyncLock keyLock;
        lock (_locks)
        {
            var (existing, users) = _locks.GetValueOrDefault(key, (new AsyncLock(), 0));
            _locks[key] = (existing, users + 1);
            keyLock = existing;
        }
        try
        {
            var handle = await keyLock.LockAsync(cancellationToken).ConfigureAwait(false);
            return Disposable.Create(() => { handle.Dispose(); Leave(key); });
        }
        catch
        {
            Leave(key);
            throw;
        }
    }

    private void Leave(string key)
    {
        lock (_locks)
        {
            var (keyLock, users) = _locks[key];
            if (users > 1 || !useCheckedLocking) _locks[key] = (keyLock, users - 1);
            else _locks.Remove(key);
        }
    }
}
