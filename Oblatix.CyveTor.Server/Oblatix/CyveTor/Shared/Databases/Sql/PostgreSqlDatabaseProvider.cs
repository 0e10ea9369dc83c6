/*
 * The PostgreSQL provider. Its schema script uses CREATE TABLE IF NOT EXISTS, so it can run again
 * safely, and its connections come from the stored connection string.
 */
using Npgsql;

namespace Oblatix.CyveTor.Shared.Databases.Sql;

public class PostgreSqlDatabaseProvider : ISqlDatabaseProvider
{
    /// <summary>
    /// Internal so that the SQLite provider can reuse this same script.
    /// </summary>
    internal const string Schema = """
        CREATE TABLE IF NOT EXISTS SchemaInfo (Version INTEGER NOT NULL);
        CREATE TABLE IF NOT EXISTS Documents (Collection VARCHAR(200) NOT NULL, Id VARCHAR(200) NOT NULL, Content TEXT NOT NULL, UpdatedUtcTime VARCHAR(40) NOT NULL, RandomSequence VARCHAR(40) NOT NULL, PRIMARY KEY (Collection, Id));
        """;

    public string SchemaSql => Schema;

    public SqlDatabase GetDatabase(SqlConnectionInfo connectionInfo) => new(connectionInfo, info =>
    {
        var builder = new NpgsqlConnectionStringBuilder(info.ConnectionString);
        // Pool info overrides the Database part of the connection string.
        if (info.PoolInfo is not null) builder.Database = info.PoolInfo.DatabaseName;
        return new NpgsqlConnection(builder.ConnectionString);
    });

    public void ClearPools() => NpgsqlConnection.ClearAllPools();
}
