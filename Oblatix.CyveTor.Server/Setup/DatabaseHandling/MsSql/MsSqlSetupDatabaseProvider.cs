/*
 * Carries out the SQL Server setup steps. Names and the password reach the server as parameters.
 * The server quotes them inside dynamic SQL and then executes it, because CREATE LOGIN and CREATE
 * DATABASE take no parameters.
 */
using System.Data.Common;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Microsoft.Data.SqlClient;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling.MsSql;

/// <summary>
/// Names are quoted by the server (QUOTENAME), so they travel as parameters too.
/// </summary>
public class MsSqlSetupDatabaseProvider : ISetupDatabaseProvider
{
    public async Task<DbConnection> OpenConnectionAsync(string serverName, string? username, string? password, CancellationToken cancellationToken = default)
    {
        // Connects to master, since the databases to be created don't exist yet.
        var connection = new SqlConnection(BuildConnectionString(serverName, "master", username, password));
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    public async Task CreateLoginAsync(DbConnection connection, string username, string password, CancellationToken cancellationToken)
    {
        // An existing login is left as it is, with its password unchanged. QUOTENAME with a single
        // quote makes the password a string literal and doubles any quotes inside it.
        await using var command = connection.CreateCommand(
            "IF SUSER_ID(@name) IS NULL BEGIN DECLARE @sql NVARCHAR(MAX) = N'CREATE LOGIN ' + QUOTENAME(@name) + N' WITH PASSWORD = ' + QUOTENAME(@password, ''''); EXEC(@sql) END",
            ("@name", username), ("@password", password));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task CreateDatabaseAsync(DbConnection connection, string databaseName, string owner, CancellationToken cancellationToken)
    {
        // There is no existence check, so a database name that is already taken makes CREATE
        // DATABASE fail. ALTER AUTHORIZATION then hands the new database to the login.
        await using var command = connection.CreateCommand(
            "DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC(@sql); " +
            "SET @sql = N'ALTER AUTHORIZATION ON DATABASE::' + QUOTENAME(@name) + N' TO ' + QUOTENAME(@owner); EXEC(@sql)",
            ("@name", databaseName), ("@owner", owner));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <param name="username">Null signs in as the Windows user.</param>
    public static string BuildConnectionString(string serverName, string databaseName, string? username, string? password)
    {
        // Without a username the connection uses integrated security and no password is set; with
        // one, it uses SQL authentication.
        var builder = new SqlConnectionStringBuilder { DataSource = serverName, InitialCatalog = databaseName, IntegratedSecurity = username is null };
        if (username is not null)
        {
            builder.UserID = username;
            builder.Password = password;
        }
        return builder.ConnectionString;
    }
}
