using System.Reactive.Disposables;

namespace Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
/// A lock that can be awaited; disposing the returned handle releases it.
/// </summary>
public sealed class AsyncLock
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
    {
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return Disposable.Create(() => _semaphore.Release());
    }
}
