/*
 * Turns every TeamSaved event into a request for the primary team updater to run one second later.
 * It does this through a subscription that Start creates once and Stop disposes.
 */
using System;
using System.Reactive.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public class PrimaryTeamSavedObserver
{
    private readonly IObservable<TeamSaved> _teamSavedObservable;
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
    private IDisposable? _subscription;

    public PrimaryTeamSavedObserver(
        IObservable<TeamSaved> teamSavedObservable,
        PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler
    )
    {
        _teamSavedObservable = teamSavedObservable;
        _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
    }
    
    public void Start()
    {
        // Repeated Start calls keep the one existing subscription instead of adding a second.
        if (_subscription is not null)
        {
            return;
        }
        
        _subscription = _teamSavedObservable
            .ObserveOn(Schedulers.TaskPool)
            .Subscribe(_ => _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(1)));
    }

    public void Stop()
    {
        _subscription?.Dispose();
        // Clearing the field lets a later Start subscribe again.
        _subscription = null;
    }
}
