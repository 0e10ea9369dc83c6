/*
 * Runs TeamGarbageCollector from an AsyncTaskScheduler whose callback returns the delay before its
 * next run, so nothing runs until Schedule is first called and StopAsync ends the cycle.
 */
using Oblatix.CyveTor.Shared;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// Runs the team garbage collection once a day, retrying after a minute when it fails.
/// </summary>
public class TeamGarbageCollectorScheduler
{
    private readonly AsyncTaskScheduler _taskScheduler;
    private readonly TeamGarbageCollector _teamGarbageCollector;
    private readonly ILogger<TeamGarbageCollectorScheduler> _logger;

    public TeamGarbageCollectorScheduler(TeamGarbageCollector teamGarbageCollector, ILogger<TeamGarbageCollectorScheduler> logger)
    {
        _teamGarbageCollector = teamGarbageCollector;
        _logger = logger;
        _taskScheduler = new AsyncTaskScheduler(CollectGarbageAsync);
    }

    public Task StopAsync() => _taskScheduler.StopAsync();

    public void Schedule(TimeSpan time) => _taskScheduler.Schedule(time);

    private async Task<TimeSpan?> CollectGarbageAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _teamGarbageCollector.CollectAsync(cancellationToken).ConfigureAwait(false);
            // After a successful collection the next run is one day away, which keeps the
            // collection repeating once it has started.
            return TimeSpan.FromDays(1);
        }
        catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
        {
            // A stop through this scheduler's token ends the cycle quietly, while cancellation
            // from any other token is handled as a failure.
            return null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error collecting team garbage");
            // Each failure is logged and retried after one minute, so a lasting fault logs an
            // error once a minute.
            return TimeSpan.FromMinutes(1);
        }
    }
}
