/*
 * The SQLite provider. It reuses the PostgreSQL schema script, ignores pool info and connects with
 * the stored string as it is.
 */
using Microsoft.Data.Sqlite;

namespace Oblatix.CyveTor.Shared.Databases.Sql;

/// <summary>
/// A database file; its folder is created when missing.
/// </summary>
public class SqliteDatabaseProvider : ISqlDatabaseProvider
{
    public string SchemaSql => PostgreSqlDatabaseProvider.Schema;

    public SqlDatabase GetDatabase(SqlConnectionInfo connectionInfo) => new(connectionInfo, info =>
    {
        var file = new SqliteConnectionStringBuilder(info.ConnectionString).DataSource;
        // A relative file path resolves against the current directory. Creating the folder first
        // lets SQLite create its file even when that folder didn't exist.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        return new SqliteConnection(info.ConnectionString);
    });

    public void ClearPools() => SqliteConnection.ClearAllPools();
}
