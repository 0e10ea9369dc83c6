namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

/// <summary>
/// The database services of the setup wizard, there once the configured database is initialized.
/// </summary>
public interface ISetupDatabaseServiceProvider : IServiceProvider
{
    bool IsInitialized { get; }
}
