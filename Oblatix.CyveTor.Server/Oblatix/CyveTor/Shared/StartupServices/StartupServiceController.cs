/*
 * Starts the startup services one at a time, in the order the enumerable yields them, and records
 * those that did not report Stopped. Stopping works on that record only, in reverse order. The
 * shared _running list is guarded by a lock on itself. Stop takes a reversed copy of the list and
 * clears it, so a second stop does nothing until services are started again.
 */
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Shared.StartupServices;

/// <summary>
/// Starts every registered startup service in registration order and stops the running ones in
/// reverse order.
/// </summary>
public class StartupServiceController
{
    private readonly IEnumerable<IStartupService> _startupServices;
    private readonly ILogger<StartupServiceController> _logger;
    /// <summary>
    /// Services whose start did not return Stopped, in the order they started.
    /// </summary>
    private readonly List<IStartupService> _running = [];

    public StartupServiceController(IEnumerable<IStartupService> startupServices, ILogger<StartupServiceController> logger)
    {
        _startupServices = startupServices;
        _logger = logger;
    }

    public async Task StartAllServicesAsync(CancellationToken cancellationToken)
    {
        foreach (var startupService in _startupServices)
        {
            // Each start is awaited before the next one begins, so a later service starts only
            // after the earlier ones have finished starting.
            var result = await startupService.StartAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Startup service {Service}: {Result}", startupService.GetType().Name, result);
            // A Stopped result is logged but not recorded, so that service is never stopped.
            if (result == StartupServiceStartResult.Stopped) continue;
            lock (_running) _running.Add(startupService);
        }
    }

    /// <summary>
    /// A service that fails or outlasts the timeout is logged and the rest are still stopped.
    /// </summary>
    public async Task StopAllServicesAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // One linked token serves every service, so the timeout covers the whole sequence: with 10
        // seconds and a first service taking 8, the rest share 2.
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout);
        IStartupService[] running;
        lock (_running)
        {
            // The copy is reversed and the list cleared under the lock, so the stops run outside
            // it.
            running = Enumerable.Reverse(_running).ToArray();
            _running.Clear();
        }

        foreach (var startupService in running)
        {
            try
            {
                // WaitAsync ends the wait once the token is cancelled, even if StopAsync ignores
                // the token; that stop task may keep running.
                await startupService.StopAsync(timeoutSource.Token).WaitAsync(timeoutSource.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A timeout arrives here as a cancellation exception, and the loop goes on with
                // the next service.
                _logger.LogError(ex, "Startup service {Service} did not stop", startupService.GetType().Name);
            }
        }
    }
}
