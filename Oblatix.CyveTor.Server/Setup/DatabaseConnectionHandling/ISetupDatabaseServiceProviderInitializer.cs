/*
 * Guards setup's database service provider: callers hold LockAsync's handle while they
 * uninitialize and initialize it.
 */
namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

public interface ISetupDatabaseServiceProviderInitializer : ISetupDatabaseServiceProvider
{
    Task<IDisposable> LockAsync(CancellationToken cancellationToken = default);

    Task InitializeAsync(CancellationToken cancellationToken);

    Task UninitializeAsync(CancellationToken cancellationToken);
}
