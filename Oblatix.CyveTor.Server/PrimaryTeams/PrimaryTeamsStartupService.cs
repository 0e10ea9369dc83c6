/*
 * Starts primary team maintenance at application startup by queuing a first updater run ten
 * seconds out and then subscribing to team saves. On stop it tears these down in reverse order.
 */
using Oblatix.CyveTor.Shared.StartupServices;
using System;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public class PrimaryTeamsStartupService : IStartupService
{
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
    private readonly PrimaryTeamSavedObserver _primaryTeamSavedObserver;

    public PrimaryTeamsStartupService(
        PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler,
        PrimaryTeamSavedObserver primaryTeamSavedObserver
    )
    {
        _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
        _primaryTeamSavedObserver = primaryTeamSavedObserver;
    }

    public Task<StartupServiceStartResult> StartAsync(
        System.Threading.CancellationToken cancellationToken
    )
    {
        _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(10));
        _primaryTeamSavedObserver.Start();

        // Neither step blocks or reads the token, so Success is returned synchronously.
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public async Task StopAsync(System.Threading.CancellationToken cancellationToken)
    {
        // Stopping the observer first keeps team saves from queuing new runs while the scheduler
        // shuts down.
        _primaryTeamSavedObserver.Stop();
        await _primaryTeamUpdaterScheduler.StopAsync();
    }
}
