/*
 * Fills the database settings for PostgreSQL: both connection strings share the host, port and
 * credentials and differ only in database name. The async form writes just these keys to the
 * settings file.
 */
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling.PostgreSql;

public static class PostgreSqlDatabaseSettingsExtensions
{
    public static DynamicSettings SetPostgreSqlDatabase(this DynamicSettings settings, DatabaseSetupConnectionInfo connectionInfo)
    {
        // The server name is split once into host and port, with the port 5432 when none is given.
        var (host, port) = PostgreSqlSetupDatabaseProvider.ParseServerName(connectionInfo.ServerName);
        return settings.SetDatabase(
            "PostgreSql",
            PostgreSetupHelper.BuildConnectionString(host, port, connectionInfo.CoreDatabaseName, connectionInfo.Username, connectionInfo.Password),
            PostgreSetupHelper.BuildConnectionString(host, port, connectionInfo.ReportsDatabaseName, connectionInfo.Username, connectionInfo.Password));
    }

    public static Task SetPostgreSqlDatabaseAsync(this SettingsFileUpdater settingsFileUpdater, DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken)
        => settingsFileUpdater.SetDatabaseAsync(DynamicSettings.Empty.SetPostgreSqlDatabase(connectionInfo), cancellationToken);
}
