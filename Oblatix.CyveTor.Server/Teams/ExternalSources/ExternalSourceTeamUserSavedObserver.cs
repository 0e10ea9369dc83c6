using System.Reactive.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

/// <summary>
/// Refreshes every team that follows an outside source, whatever its age, a second after users
/// stop being saved, so a saved user joins or leaves their groups' teams at once.
/// </summary>
public class ExternalSourceTeamUserSavedObserver(
    IObservable<UserSaved> userSavedObservable,
    ExternalSourceTeamRefreshService teamRefreshService,
    ILogger<ExternalSourceTeamUserSavedObserver> logger)
{
    private IDisposable? _subscription;

    // Refreshes run one after another, so a save during a refresh brings one more.
    public void Start() => _subscription ??= userSavedObservable
        .Throttle(TimeSpan.FromSeconds(1), Schedulers.TaskPool)
        .Select(_ => Observable.FromAsync(RefreshAllTeamsAsync))
        .Concat()
        .Subscribe();

    public void Stop()
    {
        _subscription?.Dispose();
        _subscription = null;
    }

    private async Task RefreshAllTeamsAsync(CancellationToken cancellationToken)
    {
        try
        {
            await teamRefreshService.RefreshAllTeamsAsync(TimeSpan.Zero, cancellationToken).LastOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (!cancellationToken.IsCancellationRequested)
        {
            logger.LogError(e, "Error refreshing the external source teams after a user's save");
        }
    }
}
