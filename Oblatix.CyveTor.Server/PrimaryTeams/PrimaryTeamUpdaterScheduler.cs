/*
 * Runs PrimaryTeamUpdater.UpdateAllAsync as the callback of an AsyncTaskScheduler and returns a
 * TimeSpan? to it. The callback returns one day after success, one minute after a logged error,
 * and null when cancelled.
 */
using Oblatix.CyveTor.Shared;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public class PrimaryTeamUpdaterScheduler
{
    private readonly AsyncTaskScheduler _taskScheduler;
    private readonly PrimaryTeamUpdater _primaryTeamUpdater;
    private readonly ILogger<PrimaryTeamUpdaterScheduler> _logger;

    public PrimaryTeamUpdaterScheduler(
        PrimaryTeamUpdater primaryTeamUpdater,
        ILogger<PrimaryTeamUpdaterScheduler> logger)
    {
        _primaryTeamUpdater = primaryTeamUpdater;
        _logger = logger;
        _taskScheduler = new AsyncTaskScheduler(UpdatePrimaryTeamsAsync);
    }

    public Task StopAsync() => _taskScheduler.StopAsync();

    public void Schedule(TimeSpan time) => _taskScheduler.Schedule(time);

    private async Task<TimeSpan?> UpdatePrimaryTeamsAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _primaryTeamUpdater.UpdateAllAsync(cancellationToken).ConfigureAwait(false);

            return TimeSpan.FromDays(1);
        }
        catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
        {
            return null;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error updating primary teams");

            return TimeSpan.FromMinutes(1);
        }
    }
}
