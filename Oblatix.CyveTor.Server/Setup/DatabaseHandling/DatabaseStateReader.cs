/*
 * Decides whether setup must configure, upgrade or refuse the databases. It reads each SQL
 * database's schema version through a service provider built from the settings.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// Compares the schema version of both databases with this version's; a database that can't be
/// opened throws.
/// </summary>
public class DatabaseStateReader(DatabaseServiceProviderFactory databaseServiceProviderFactory, GlobalAppSettings appSettings)
{
    public async Task<DatabaseState> GetAsync(DynamicSettings? settings = null, CancellationToken cancellationToken = default)
    {
        // Settings that are passed in are checked instead of the current snapshot's.
        settings ??= appSettings.GetSnapshot().GetDynamicSettings();
        // Without a provider the result is NotConfigured, and no database is opened.
        if (new GlobalAppSettingsSnapshot(settings).GetDatabaseProvider() is null)
            return DatabaseState.NotConfigured;

        // This provider is built only for this check and is disposed at the end.
        using var databaseServiceProvider = databaseServiceProviderFactory.Create(settings);
        var databaseInitializationService = databaseServiceProvider.GetRequiredService<DatabaseInitializationService>();
        var versions = new List<int>();
        foreach (var database in databaseServiceProvider.GetServices<SqlDatabase>())
            versions.Add(await databaseInitializationService.GetSchemaVersionAsync(database, cancellationToken).ConfigureAwait(false));

        // A newer version takes precedence over an older one. With a current version of 5,
        // versions 6 and 4 give IncompatibleVersion, 5 and 4 give UpgradeNeeded, and 5 and 5 give
        // UpToDate.
        if (versions.Max() > DatabaseInitializationService.SchemaVersion) return DatabaseState.IncompatibleVersion;
        return versions.Min() < DatabaseInitializationService.SchemaVersion ? DatabaseState.UpgradeNeeded : DatabaseState.UpToDate;
    }
}
