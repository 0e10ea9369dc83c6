/*
 * Runs the startup services beside the host's own startup and records their progress in the shared
 * state accessor: Starting, then Started or Failed, and Stopped after shutdown.
 */
using Microsoft.Extensions.Hosting;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Hosting;

/// <summary>
/// Starts the startup services in the background, so the server already answers
/// serverStarting/getState while they start, and stops them when the host stops.
/// </summary>
public class StartupServicesRunner : IHostedService
{
    private readonly StartupServiceController _startupServiceController;
    private readonly StartupServicesStateAccessor _stateAccessor;
    private readonly ILogger<StartupServicesRunner> _logger;
    private readonly CancellationTokenSource _stopping = new();
    /// <summary>
    /// Stays a completed task until StartAsync runs, so StopAsync without a prior start does not
    /// wait.
    /// </summary>
    private Task _starting = Task.CompletedTask;

    public StartupServicesRunner(StartupServiceController startupServiceController, StartupServicesStateAccessor stateAccessor, ILogger<StartupServicesRunner> logger)
    {
        _startupServiceController = startupServiceController;
        _stateAccessor = stateAccessor;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _stateAccessor.State = StartupServicesState.Starting;
        // Task.Run gets CancellationToken.None so the start is always scheduled; cancellation
        // reaches it through _stopping, not through the host's start token.
        _starting = Task.Run(() => StartServicesAsync(_stopping.Token), CancellationToken.None);
        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _stopping.CancelAsync().ConfigureAwait(false);
        // Waits for the start to end, so stopping never overlaps starting; this await does not
        // throw, because StartServicesAsync catches every exception.
        await _starting.ConfigureAwait(false);
        await _startupServiceController.StopAllServicesAsync(TimeSpan.FromMinutes(1), cancellationToken).ConfigureAwait(false);
        _stateAccessor.State = StartupServicesState.Stopped;
    }

    private async Task StartServicesAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _startupServiceController.StartAllServicesAsync(cancellationToken).ConfigureAwait(false);
            _stateAccessor.State = StartupServicesState.Started;
        }
        catch (Exception ex)
        {
            // A cancellation from StopAsync is caught here too and logged as a failure; the state
            // stays Failed until StopAsync sets Stopped.
            _logger.LogError(ex, "Startup services failed to start");
            _stateAccessor.State = StartupServicesState.Failed;
        }
    }
}
