/*
 * Drives TagCombinationListFileUpdater from an AsyncTaskScheduler whose callback runs the updater
 * and returns the delay before another run. Schedule sets the next run, Pause pushes it to an
 * infinite delay and StopAsync ends the scheduler. The callback never throws: a success or a stop
 * ends with no follow-up, while any other failure is logged and answered with a one-minute delay.
 */
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Runs <see cref="TagCombinationListFileUpdater"/> when scheduled, again a minute after a failure.
/// </summary>
public class TagCombinationListFileUpdateScheduler
{
    private readonly IScopedTaskRunner _scopedTaskRunner;
    private readonly ILogger<TagCombinationListFileUpdateScheduler> _logger;
    private readonly AsyncTaskScheduler _taskScheduler;

    public TagCombinationListFileUpdateScheduler(IScopedTaskRunner scopedTaskRunner, ILogger<TagCombinationListFileUpdateScheduler> logger)
    {
        _scopedTaskRunner = scopedTaskRunner;
        _logger = logger;
        _taskScheduler = new AsyncTaskScheduler(UpdateAsync);
    }

    public void Schedule(TimeSpan time) => _taskScheduler.Schedule(time);

    /// <summary>
    /// Drops the pending run until the next <see cref="Schedule"/>.
    /// </summary>
    public void Pause() => _taskScheduler.Schedule(Timeout.InfiniteTimeSpan);

    public Task StopAsync() => _taskScheduler.StopAsync();

    private async Task<TimeSpan?> UpdateAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The updater is resolved through the scoped task runner on each run, so it and its
            // dependencies live only for that run.
            await _scopedTaskRunner.ExecuteAsync<TagCombinationListFileUpdater>(a => a.UpdateAsync(cancellationToken), cancellationToken).ConfigureAwait(false);
            return null;
        }
        catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
        {
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Tag combination list file update failed");
            return TimeSpan.FromMinutes(1);
        }
    }
}
