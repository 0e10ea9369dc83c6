using System.Data.Common;
using Oblatix.CyveTor.Shared.Databases.Sql;

namespace Oblatix.CyveTor.Shared.DatabaseInitialization;

/// <summary>
/// Creates the plain schema in the core and reports databases and records its version.
/// </summary>
public class DatabaseInitializationService(ISqlDatabaseProvider databaseProvider, IEnumerable<SqlDatabase> databases)
{
    public const int SchemaVersion = 1;

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        foreach (var database in databases)
        {
            if (await GetSchemaVersionAsync(database, cancellationToken).ConfigureAwait(false) > SchemaVersion)
                throw new InvalidOperationException("The database was created by a newer version of CyveTor Server.");
            await database.ExecuteAsync(databaseProvider.SchemaSql, cancellationToken).ConfigureAwait(false);
            await database.ExecuteAsync("DELETE FROM SchemaInfo", cancellationToken).ConfigureAwait(false);
            await database.ExecuteAsync("INSERT INTO SchemaInfo (Version) VALUES (@version)", cancellationToken, ("@version", SchemaVersion)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Lets go of the databases: their pooled connections are closed.
    /// </summary>
    public Task UninitializeAsync(CancellationToken cancellationToken)
    {
        databaseProvider.ClearPools();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The recorded schema version, 0 for a database without the schema. Throws when the database
    /// can't be opened.
    /// </summary>
    public async Task<int> GetSchemaVersionAsync(SqlDatabase database, CancellationToken cancellationToken)
    {
        await using var connection = await database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand("SELECT MAX(Version) FROM SchemaInfo");
        try
        {
            var version = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            return version is null or DBNull ? 0 : Convert.ToInt32(version);
        }
        catch (DbException)
        {
            return 0;
        }
    }
}
