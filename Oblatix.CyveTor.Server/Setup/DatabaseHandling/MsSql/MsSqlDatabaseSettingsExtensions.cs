/*
 * Fills the database settings for SQL Server: both connection strings share the server and
 * credentials and differ only in database name.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling.MsSql;

public static class MsSqlDatabaseSettingsExtensions
{
    public static DynamicSettings SetMsSqlDatabase(this DynamicSettings settings, DatabaseSetupConnectionInfo connectionInfo)
        => settings.SetDatabase(
            "MsSql",
            MsSqlSetupDatabaseProvider.BuildConnectionString(connectionInfo.ServerName, connectionInfo.CoreDatabaseName, connectionInfo.Username, connectionInfo.Password),
            MsSqlSetupDatabaseProvider.BuildConnectionString(connectionInfo.ServerName, connectionInfo.ReportsDatabaseName, connectionInfo.Username, connectionInfo.Password));

    /// <summary>
    /// Starts from empty settings, so only these three keys reach the file.
    /// </summary>
    public static Task SetMsSqlDatabaseAsync(this SettingsFileUpdater settingsFileUpdater, DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken)
        => settingsFileUpdater.SetDatabaseAsync(DynamicSettings.Empty.SetMsSqlDatabase(connectionInfo), cancellationToken);
}
