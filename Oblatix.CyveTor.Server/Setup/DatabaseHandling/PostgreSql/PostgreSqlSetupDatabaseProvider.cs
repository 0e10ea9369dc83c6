using System.Data.Common;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Npgsql;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling.PostgreSql;

/// <summary>
/// Names are quoted by the server (format's %I and %L), so they travel as parameters too.
/// </summary>
public class PostgreSqlSetupDatabaseProvider : ISetupDatabaseProvider
{
    /// <summary>
    /// "host:port", the port 5432 when not given.
    /// </summary>
    public static (string Host, int Port) ParseServerName(string serverName)
    {
        var separator = serverName.LastIndexOf(':');
        // Splits at the last colon, so "db.local:5433" gives ("db.local", 5433) and "db.local"
        // gives port 5432. A non-numeric port throws.
        return separator < 0 ? (serverName, 5432) : (serverName[..separator], int.Parse(serverName[(separator + 1)..]));
    }

    public async Task<DbConnection> OpenConnectionAsync(string serverName, string? username, string? password, CancellationToken cancellationToken = default)
    {
        var (host, port) = ParseServerName(serverName);
        // Connects to the postgres database, since the databases to be created don't exist yet.
        var builder = new NpgsqlConnectionStringBuilder { Host = host, Port = port, Database = "postgres", Username = username, Password = password };
        var connection = new NpgsqlConnection(builder.ConnectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    public async Task CreateLoginAsync(DbConnection connection, string username, string password, CancellationToken cancellationToken)
    {
        await using var exists = connection.CreateCommand("SELECT COUNT(*) FROM pg_roles WHERE rolname = @name", ("@name", username));
        // An existing role is altered instead of created, so its login right and password are
        // reset to the given ones.
        var statement = Convert.ToInt32(await exists.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false)) == 0
            ? "SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', @name::text, @password::text)"
            : "SELECT format('ALTER ROLE %I LOGIN PASSWORD %L', @name::text, @password::text)";
        await ExecuteFormattedAsync(connection, statement, cancellationToken, ("@name", username), ("@password", password)).ConfigureAwait(false);
    }

    public Task CreateDatabaseAsync(DbConnection connection, string databaseName, string owner, CancellationToken cancellationToken)
        => ExecuteFormattedAsync(connection, "SELECT format('CREATE DATABASE %I OWNER %I', @name::text, @owner::text)", cancellationToken, ("@name", databaseName), ("@owner", owner));

    private static async Task ExecuteFormattedAsync(DbConnection connection, string formatSql, CancellationToken cancellationToken, params (string, object?)[] parameters)
    {
        // The ::text casts give format's arguments a known type.
        await using var format = connection.CreateCommand(formatSql, parameters);
        // The format query returns a single string: the statement to run.
        var statement = (string)(await format.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))!;
        await using var command = connection.CreateCommand(statement);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
