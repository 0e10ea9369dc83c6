using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Plugins.Scheduler;

namespace CyveTor.Server.Plugins.Jira.Sync;

/// <summary>
/// Syncs every user's tagged time to Jira each hour (the sync itself checks that syncing is on);
/// scheduling again restarts the hour. The runs are outside any user's context.
/// </summary>
public class SyncScheduler(SyncService syncService, ILogger<SyncScheduler> logger) : IPluginScheduler
{
    private static readonly TimeSpan Interval = TimeSpan.FromHours(1);
    private readonly Lock _lock = new();
    private CancellationTokenSource? _cancellation;
    private Task _loop = Task.CompletedTask;

    public void Schedule()
    {
        lock (_lock)
        {
            _cancellation?.Cancel();
            _cancellation = new CancellationTokenSource();
            var cancellationToken = _cancellation.Token;
            using (ExecutionContext.SuppressFlow())
                _loop = Task.Run(() => LoopAsync(cancellationToken));
        }
    }

    public async Task Stop()
    {
        Task loop;
        lock (_lock)
        {
            _cancellation?.Cancel();
            loop = _loop;
        }

        await loop.ConfigureAwait(false);
    }

    /// <summary>
    /// Syncs every user now, outside the caller's user context.
    /// </summary>
    public Task SyncAllAsync()
    {
        using (ExecutionContext.SuppressFlow())
            return Task.Run(() => syncService.SyncActivitiesToJira());
    }

    private async Task LoopAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(Interval);
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    await syncService.SyncActivitiesToJira(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    logger.LogError(e, "Jira sync failed");
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
