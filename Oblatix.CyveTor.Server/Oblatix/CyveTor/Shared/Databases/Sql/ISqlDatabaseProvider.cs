namespace Oblatix.CyveTor.Shared.Databases.Sql;

public interface ISqlDatabaseProvider
{
    /// <summary>
    /// Creates the plain schema where it is missing: the schema version and the document table.
    /// </summary>
    string SchemaSql { get; }

    SqlDatabase GetDatabase(SqlConnectionInfo connectionInfo);

    /// <summary>
    /// Closes the pooled connections, so that a database left behind is no longer held open.
    /// </summary>
    void ClearPools();
}
