using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

/// <summary>
/// Starts the hourly refresh of the teams that follow an outside source a minute after the start.
/// </summary>
public class ExternalSourceTeamRefreshStartupService(ExternalSourceTeamRefreshScheduler scheduler) : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        scheduler.Schedule(TimeSpan.FromMinutes(1));
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken) => scheduler.StopAsync();
}
