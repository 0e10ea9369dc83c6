/*
 * The SQL Server provider. Its schema script creates the version table and the document table only
 * when they are absent. Each database opens a SqlConnection built from the stored connection
 * string.
 */
using Microsoft.Data.SqlClient;

namespace Oblatix.CyveTor.Shared.Databases.Sql;

public class MsSqlDatabaseProvider : ISqlDatabaseProvider
{
    public string SchemaSql => """
        IF OBJECT_ID(N'SchemaInfo') IS NULL CREATE TABLE SchemaInfo (Version INT NOT NULL);
        IF OBJECT_ID(N'Documents') IS NULL CREATE TABLE Documents (Collection NVARCHAR(200) NOT NULL, Id NVARCHAR(200) NOT NULL, Content NVARCHAR(MAX) NOT NULL, UpdatedUtcTime NVARCHAR(40) NOT NULL, RandomSequence NVARCHAR(40) NOT NULL, PRIMARY KEY (Collection, Id));
        """;

    public SqlDatabase GetDatabase(SqlConnectionInfo connectionInfo) => new(connectionInfo, info =>
    {
        var builder = new SqlConnectionStringBuilder(info.ConnectionString);
        // With pool info present, the initial catalog is set to the pool's database name, so the
        // connection reaches that database.
        if (info.PoolInfo is not null) builder.InitialCatalog = info.PoolInfo.DatabaseName;
        return new SqlConnection(builder.ConnectionString);
    });

    public void ClearPools() => SqlConnection.ClearAllPools();
}
