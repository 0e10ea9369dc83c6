/*
 * Runs the external-source team refresh in the background through an AsyncTaskScheduler that calls
 * OnRefreshExternalSourceTeams. Schedule stores a one-shot force flag and queues a run. The
 * callback reads and clears that flag, picks a refresh age, and drains the refresh service's async
 * sequence. It returns one hour after success or after a logged failure, and null when its own
 * token is cancelled.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Profiling;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

public class ExternalSourceTeamRefreshScheduler
{
    private readonly ILogger<ExternalSourceTeamRefreshScheduler> _logger;
    private readonly ExternalSourceTeamRefreshService _teamRefreshService;
    private readonly AsyncTaskScheduler _taskScheduler;
    /// <summary>
    /// Holds for one run only, because the callback resets it as soon as it has read it.
    /// </summary>
    private bool _forceAllOnNextRefresh;
    private static readonly TimeSpan MinRefreshAge = TimeSpan.FromDays( 1 );

    public ExternalSourceTeamRefreshScheduler( ILogger<ExternalSourceTeamRefreshScheduler> logger, ExternalSourceTeamRefreshService teamRefreshService )
    {
        _logger = logger;
        _teamRefreshService = teamRefreshService;
        _taskScheduler = new AsyncTaskScheduler( OnRefreshExternalSourceTeams );
    }

    public Task StopAsync() => _taskScheduler.StopAsync();

    public void Schedule( TimeSpan time, bool forceAll = false )
    {
        _forceAllOnNextRefresh = forceAll;
        _taskScheduler.Schedule( time );
    }

    private async Task<TimeSpan?> OnRefreshExternalSourceTeams( CancellationToken cancellationToken )
    {
        using var profilerTask = Profiler.NewTask( $"{nameof( ExternalSourceTeamRefreshScheduler )}.{nameof( OnRefreshExternalSourceTeams )}" );
        try
        {
            // Example: Schedule(t, true) passes TimeSpan.Zero as the age, while a normal run
            // passes one day.
            var age = _forceAllOnNextRefresh ? TimeSpan.Zero : MinRefreshAge;
            _forceAllOnNextRefresh = false;
            // LastOrDefaultAsync enumerates the whole sequence so every refresh runs, and it
            // discards the yielded values.
            await _teamRefreshService.RefreshAllTeamsAsync( age, cancellationToken ).LastOrDefaultAsync( cancellationToken ).ConfigureAwait( false );
        }
        catch( OperationCanceledException ex ) when( ex.CancellationToken == cancellationToken )
        {
            return null;
        }
        catch( Exception ex )
        {
            _logger.LogError( ex, ex.Message );
        }

        return TimeSpan.FromHours( 1 );
    }
}
