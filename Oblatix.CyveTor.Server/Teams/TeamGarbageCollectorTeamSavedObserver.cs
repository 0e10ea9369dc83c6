using System.Reactive.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// Turns every TeamSaved event into a team garbage collection scheduled one second later.
/// </summary>
public class TeamGarbageCollectorTeamSavedObserver(IObservable<TeamSaved> teamSavedObservable, TeamGarbageCollectorScheduler teamGarbageCollectorScheduler)
{
    private IDisposable? _subscription;

    public void Start() => _subscription ??= teamSavedObservable
        .ObserveOn(Schedulers.TaskPool)
        .Subscribe(_ => teamGarbageCollectorScheduler.Schedule(TimeSpan.FromSeconds(1)));

    public void Stop()
    {
        _subscription?.Dispose();
        _subscription = null;
    }
}
