namespace Oblatix.CyveTor.Shared.Databases.Sql;

/// <summary>
/// The database the connections are opened on, in place of the one the connection string names.
/// </summary>
public record SqlConnectionPoolInfo(string DatabaseName);
