namespace Oblatix.CyveTor.Shared.StartupServices;

/// <summary>
/// A service started once the server's services are ready and stopped when it shuts down.
/// </summary>
public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}
