/*
 * Runs the server-side creation steps over one admin connection, which is disposed when they
 * finish.
 */
namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// Creates the core and reports databases and the application login that owns them.
/// </summary>
public class DatabaseSetupService(ISetupDatabaseProvider setupDatabaseProvider)
{
    public async Task CreateDatabaseAsync(DatabaseSetupConnectionInfo connectionInfo, string? adminUsername, string? adminPassword, CancellationToken cancellationToken)
    {
        // The admin credentials may be null; the provider decides what that means, and SQL Server
        // then signs in as the Windows user.
        await using var connection = await setupDatabaseProvider
            .OpenConnectionAsync(connectionInfo.ServerName, adminUsername, adminPassword, cancellationToken)
            .ConfigureAwait(false);
        // The login comes first because both databases are then given to it as owner.
        await setupDatabaseProvider.CreateLoginAsync(connection, connectionInfo.Username, connectionInfo.Password, cancellationToken).ConfigureAwait(false);
        await setupDatabaseProvider.CreateDatabaseAsync(connection, connectionInfo.CoreDatabaseName, connectionInfo.Username, cancellationToken).ConfigureAwait(false);
        await setupDatabaseProvider.CreateDatabaseAsync(connection, connectionInfo.ReportsDatabaseName, connectionInfo.Username, cancellationToken).ConfigureAwait(false);
    }
}
