namespace Oblatix.CyveTor.Shared.Databases.Sql;

/// <summary>
/// A connection of one provider ("SQLite", "PostgreSql" or "MsSql").
/// </summary>
public record SqlConnectionInfo(
    DatabaseTypes? DatabaseType,
    string Provider,
    string ConnectionString,
    string? TenantId,
    SqlConnectionPoolInfo? PoolInfo);
