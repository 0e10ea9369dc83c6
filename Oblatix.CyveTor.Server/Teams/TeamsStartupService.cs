using Oblatix.CyveTor.Server.Teams.ExternalSources;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// Collects the teams' garbage ten seconds after the start, then daily and a second after a team
/// is saved; refreshes the teams that follow an outside source when a user is saved.
/// </summary>
public class TeamsStartupService(
    TeamGarbageCollectorScheduler teamGarbageCollectorScheduler,
    TeamGarbageCollectorTeamSavedObserver teamGarbageCollectorTeamSavedObserver,
    ExternalSourceTeamUserSavedObserver externalSourceTeamUserSavedObserver) : IStartupService
{
    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        teamGarbageCollectorScheduler.Schedule(TimeSpan.FromSeconds(10));
        teamGarbageCollectorTeamSavedObserver.Start();
        externalSourceTeamUserSavedObserver.Start();
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // The observers stop first, so nothing is scheduled while the scheduler is shutting down.
        externalSourceTeamUserSavedObserver.Stop();
        teamGarbageCollectorTeamSavedObserver.Stop();
        return teamGarbageCollectorScheduler.StopAsync();
    }
}
