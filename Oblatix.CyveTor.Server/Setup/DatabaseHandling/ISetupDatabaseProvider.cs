using System.Data.Common;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// What creating the databases needs of a database server: an administrator's connection, the
/// application login and the databases it owns.
/// </summary>
public interface ISetupDatabaseProvider
{
    /// <param name="username">Null signs in as the Windows user.</param>
    Task<DbConnection> OpenConnectionAsync(string serverName, string? username, string? password, CancellationToken cancellationToken = default);

    Task CreateLoginAsync(DbConnection connection, string username, string password, CancellationToken cancellationToken);

    Task CreateDatabaseAsync(DbConnection connection, string databaseName, string owner, CancellationToken cancellationToken);
}
