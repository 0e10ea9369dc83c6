/*
 * Runs the Scoro task refresh and then the sync every hour on an AsyncTaskScheduler.
 */
using CyveTor.Server.Plugins.Scoro.DataAccess;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Plugins.Scheduler;
using Oblatix.CyveTor.Shared;

namespace CyveTor.Server.Plugins.Scoro.Sync;

/// <summary>
/// Every hour the tasks offered as tags are refreshed, then the tagged time is synced.
/// </summary>
public class ScoroScheduler(ScoroTagCombinationsUpdater tagCombinationsUpdater, SyncService syncService, ILogger<ScoroScheduler> logger) : IPluginScheduler
{
    private static readonly TimeSpan Period = TimeSpan.FromHours(1);

    private readonly AsyncTaskScheduler _scheduler = new(async cancellationToken =>
    {
        try
        {
            // The refresh and the sync run in this order, so if the refresh throws, this run's
            // sync is skipped.
            await tagCombinationsUpdater.UpdateScoroTasksAsync(cancellationToken).ConfigureAwait(false);
            await syncService.SyncAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (!cancellationToken.IsCancellationRequested)
        {
            // Errors are logged and the run still returns Period; errors raised after cancellation
            // propagate instead.
            logger.LogError(e, "Scoro tasks refresh or sync failed");
        }

        return Period;
    });

    public void Schedule() => _scheduler.Schedule(Period);

    public Task Stop() => _scheduler.StopAsync();
}
