/*
 * Connects the automatic load to application startup. On start it passes a one-minute span to the
 * scheduler and reports success at once, without waiting for a load. On stop it waits for the
 * scheduler to shut down.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public class WorkFreeDaysStartupService : IStartupService
{
    private readonly WorkFreeDaysAutomaticLoadScheduler _workFreeDaysAutomaticLoadScheduler;

    public WorkFreeDaysStartupService(WorkFreeDaysAutomaticLoadScheduler workFreeDaysAutomaticLoadScheduler)
    {
        _workFreeDaysAutomaticLoadScheduler = workFreeDaysAutomaticLoadScheduler;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _workFreeDaysAutomaticLoadScheduler.Schedule(TimeSpan.FromMinutes(1));
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _workFreeDaysAutomaticLoadScheduler.StopAsync().ConfigureAwait(false);
    }
}
