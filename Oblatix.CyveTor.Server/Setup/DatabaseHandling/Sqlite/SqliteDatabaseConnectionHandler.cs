/*
 * Switches setup to SQLite. Under the initializer's lock it shows a loading message, uninitializes
 * the database services, writes SQLite as the provider and initializes again, then returns the
 * index URL.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling.Sqlite;

/// <summary>
/// SQLite needs no server: the settings file names the provider, and the database files are made
/// in the data folder when the database is initialized.
/// </summary>
public class SqliteDatabaseConnectionHandler(
    ISetupDatabaseServiceProviderInitializer setupDatabaseServiceProviderInitializer,
    SettingsFileUpdater settingsFileUpdater,
    TranslationCache translationCache,
    IObserver<LoadingContextChanged> loadingContextObserver)
{
    public async Task<string> HandleSqliteDatabaseProviderSelectedAndGetNavigationUrlAsync(CancellationToken cancellationToken = default)
    {
        // The lock is held across all the steps, so no other initialization runs between
        // uninitialize and initialize.
        using (await setupDatabaseServiceProviderInitializer.LockAsync(cancellationToken).ConfigureAwait(false))
        {
            var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
            loadingContextObserver.OnNext(new(translation.Mapper.GetValueOrDefault("setup.initializingDb")));
            await setupDatabaseServiceProviderInitializer.UninitializeAsync(cancellationToken).ConfigureAwait(false);
            // Only the provider is given, so SetDatabaseAsync removes both connection strings from
            // the settings file.
            await settingsFileUpdater.SetDatabaseAsync(DynamicSettings.Empty.Update("database.provider", "SQLite"), cancellationToken).ConfigureAwait(false);
            // Initialization runs after the write, once the file names SQLite.
            await setupDatabaseServiceProviderInitializer.InitializeAsync(cancellationToken).ConfigureAwait(false);
            return Urls.Index();
        }
    }
}
