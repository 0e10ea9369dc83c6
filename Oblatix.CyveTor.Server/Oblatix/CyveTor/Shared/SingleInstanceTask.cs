namespace Oblatix.CyveTor.Shared;

/// <summary>
/// Runs one task at a time: a task started while another runs waits for it, or with
/// skipIfRunning is not run at all.
/// </summary>
public sealed class SingleInstanceTask
{
    private readonly SemaphoreSlim _running = new(1, 1);

    /// <returns>Whether the task ran.</returns>
    public async Task<bool> ExecuteIfNotRunningAsync(Func<Task> task, bool skipIfRunning)
    {
        if (skipIfRunning)
        {
            if (!await _running.WaitAsync(0).ConfigureAwait(false)) return false;
        }
        else
            await _running.WaitAsync().ConfigureAwait(false);

        try
        {
            await task().ConfigureAwait(false);
            return true;
        }
        finally
        {
            _running.Release();
        }
    }
}
