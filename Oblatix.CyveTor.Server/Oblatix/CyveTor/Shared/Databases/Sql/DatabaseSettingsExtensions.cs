using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Databases.Sql;

/// <summary>
/// The database keys of the settings file: "database.provider" (null until a database is chosen),
/// "database.connectionString" and "reporting.database.connectionString". A SQLite database
/// without a connection string is a file in the data folder.
/// </summary>
public static class DatabaseSettingsExtensions
{
    public static string? GetDatabaseProvider(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("database.provider");

    public static SqlConnectionInfo GetConnectionInfo(this IGlobalAppSettingsSnapshot snapshot, DatabaseTypes databaseType)
    {
        var provider = snapshot.GetDatabaseProvider() ?? "SQLite";
        var connectionString = snapshot.Get<string>(databaseType == DatabaseTypes.Core ? "database.connectionString" : "reporting.database.connectionString");
        if (string.IsNullOrEmpty(connectionString) && provider == "SQLite")
            connectionString = "Data Source=" + Path.Combine(snapshot.DataDir(), (databaseType == DatabaseTypes.Core ? DatabaseTypeFullName.CyveTorCore : DatabaseTypeFullName.CyveTorReports) + ".db");
        return new SqlConnectionInfo(databaseType, provider, connectionString ?? "", null, null);
    }
}
