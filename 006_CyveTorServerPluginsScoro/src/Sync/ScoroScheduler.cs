using CyveTor.Server.Plugins.Scoro.DataAccess;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Plugins.Scheduler;

namespace CyveTor.Server.Plugins.Scoro.Sync;

/// <summary>
/// Every hour the tasks offered as tags are refreshed, then the tagged time is synced.
/// </summary>
public class ScoroScheduler(ScoroTagCombinationsUpdater tagCombinationsUpdater, SyncService syncService, ILogger<ScoroScheduler> logger) : IPluginScheduler
{
    private static readonly TimeSpan Period = TimeSpan.FromHours(1);
    private Timer? _timer;
    private Task _running = Task.CompletedTask;

    public void Schedule() => _timer ??= new Timer(_ => _running = RunAsync(), null, Period, Period);

    public async Task Stop()
    {
        if (_timer is not null)
            await _timer.DisposeAsync().ConfigureAwait(false);
        await _running.ConfigureAwait(false);
    }

    private async Task RunAsync()
    {
        try
        {
            await tagCombinationsUpdater.UpdateScoroTasksAsync(CancellationToken.None).ConfigureAwait(false);
            await syncService.SyncAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Scoro tasks refresh or sync failed");
        }
    }
}
