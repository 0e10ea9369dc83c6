/*
 * Opens connections through the factory that the provider supplies, and runs statements with named
 * parameters. ExecuteAsync owns and disposes its own connection.
 */
using System.Data.Common;

namespace Oblatix.CyveTor.Shared.Databases.Sql;

/// <summary>
/// One database of a provider; every call opens a connection that the caller disposes.
/// </summary>
public class SqlDatabase(SqlConnectionInfo connectionInfo, Func<SqlConnectionInfo, DbConnection> createConnection)
{
    public async Task<DbConnection> OpenConnectionAsync(CancellationToken cancellationToken = default)
    {
        var connection = createConnection(connectionInfo);
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
        catch
        {
            // A failed open disposes the unopened connection before rethrowing, so callers only
            // ever own connections that opened.
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    public async Task<int> ExecuteAsync(string sql, CancellationToken cancellationToken, params (string Name, object? Value)[] parameters)
    {
        await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand(sql, parameters);
        // Returns the affected row count, which DocumentDatabase uses to decide whether an insert
        // must follow.
        return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
