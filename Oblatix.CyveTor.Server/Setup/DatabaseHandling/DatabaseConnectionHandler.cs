/*
 * Drives the database steps of setup and answers each step with the URL of the page to show next,
 * or null when the database is already usable. The methods that touch the active database hold the
 * initializer's public lock throughout, so reading the database state, rewriting the settings file
 * and re-initializing cannot interleave with another request. Switching databases follows one
 * order: stop the current provider, persist the new connection, pause briefly, then initialize
 * afresh. Progress texts go to the loading-context observer; MsSql and PostgreSql are handled
 * here, while SQLite is passed to its own handler.
 */
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.MsSql;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.PostgreSql;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.Sqlite;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.DependencyInjection;
using System.Net;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

public class DatabaseConnectionHandler
{
    private readonly DatabaseServiceProviderFactory _databaseServiceProviderFactory;
    private readonly ISetupDatabaseServiceProvider _setupDatabaseServiceProvider;
    private readonly ISetupDatabaseServiceProviderInitializer _setupDatabaseServiceProviderInitializer;
    private readonly SettingsFileUpdater _settingsFileUpdater;
    private readonly SqliteDatabaseConnectionHandler _sqliteDatabaseConnectionHandler;
    private readonly DatabaseStateReader _databaseStateReader;
    private readonly TranslationCache _translationCache;
    private readonly IObserver<LoadingContextChanged> _loadingContextObserver;

    public DatabaseConnectionHandler(
        DatabaseServiceProviderFactory databaseServiceProviderFactory,
        ISetupDatabaseServiceProvider setupDatabaseServiceProvider,
        ISetupDatabaseServiceProviderInitializer setupDatabaseServiceProviderInitializer,
        SettingsFileUpdater settingsFileUpdater,
        SqliteDatabaseConnectionHandler sqliteDatabaseConnectionHandler,
        DatabaseStateReader databaseStateReader,
        TranslationCache translationCache,
        IObserver<LoadingContextChanged> loadingContextObserver)
    {
        _databaseServiceProviderFactory = databaseServiceProviderFactory;
        _setupDatabaseServiceProvider = setupDatabaseServiceProvider;
        _setupDatabaseServiceProviderInitializer = setupDatabaseServiceProviderInitializer;
        _settingsFileUpdater = settingsFileUpdater;
        _sqliteDatabaseConnectionHandler = sqliteDatabaseConnectionHandler;
        _databaseStateReader = databaseStateReader;
        _translationCache = translationCache;
        _loadingContextObserver = loadingContextObserver;
    }

    public async Task<string?> ConnectOrGetNavigationUrlAsync(CancellationToken cancellationToken = default)
    {
        using ((await _setupDatabaseServiceProviderInitializer.LockAsync(cancellationToken).ConfigureAwait(false)))
        {
            // Checked after taking the lock: a request that waited while another one initialized
            // returns null instead of initializing twice, which InitializeAsync would reject.
            if (_setupDatabaseServiceProvider.IsInitialized) return null;
            try
            {
                // Inside the try, so a failed translation lookup also ends on the error page.
                var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
                DatabaseState databaseState = await _databaseStateReader.GetAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                switch (databaseState)
                {
                    case DatabaseState.UpToDate:
                    case DatabaseState.UpgradeNeeded:
                        _loadingContextObserver.OnNext(new(translation.Mapper["setup.initializingDb"]));
                        // A short pause, so the loading message shows before initialization
                        // starts.
                        await Task.Delay(1000, cancellationToken);
                        await _setupDatabaseServiceProviderInitializer.InitializeAsync(cancellationToken).ConfigureAwait(false);
                        return null;
                    case DatabaseState.NotConfigured:
                        return Urls.DatabaseProviders();
                    case DatabaseState.IncompatibleVersion:
                        // The connection-strings address is URL-encoded because it travels as a
                        // value inside the error page's URL.
                        return Urls.Error(translation.Mapper["setup.incompatibleDbVersion"], WebUtility.UrlEncode(Urls.ConnectionStrings()));
                    default:
                        // Thrown inside the try, so an unknown state also ends on the error page
                        // rather than escaping.
                        throw new ArgumentOutOfRangeException(nameof(databaseState), databaseState, "Unknown database action");
                }
            }
            catch (Exception exception)
            {
                // Every failure, cancellation included, becomes an error-page URL showing the
                // exception's raw message; nothing is rethrown.
                return Urls.Error(exception.Message, WebUtility.UrlEncode(Urls.ConnectionStrings()));
            }
        }
    }

    /// <summary>
    /// Takes no lock and touches no database for MsSql or PostgreSql; it only picks the next page.
    /// </summary>
    public async Task<string> HandleDatabaseProviderSelectedAndGetNavigationUrlAsync(
        string databaseProvider,
        bool createNewDatabase,
        CancellationToken cancellationToken = default)
    {
        // Exact, case-sensitive match.
        if (databaseProvider == "SQLite")
        {
            return await _sqliteDatabaseConnectionHandler
                .HandleSqliteDatabaseProviderSelectedAndGetNavigationUrlAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        // A new database first needs administrator credentials to create it; an existing one goes
        // to the connection settings page, here with an empty argument.
        return createNewDatabase
            ? Urls.DatabaseAdministratorCredentials()
            : Urls.DatabaseSettings("");
    }

    /// <summary>
    /// Creates the database through a temporary provider, then switches setup over to it and
    /// returns the start page. Exceptions propagate: a failure before the uninitialize step leaves
    /// the current provider running, while a failure in the final InitializeAsync leaves setup
    /// uninitialized with the new connection already saved.
    /// </summary>
    public async Task<string> HandleCreateDatabaseAndGetNavigationUrl(
        DatabaseSetupConnectionInfo connectionInfo,
        string adminUsername,
        string adminPassword,
        CancellationToken cancellationToken = default)
    {
        using ((await _setupDatabaseServiceProviderInitializer.LockAsync(cancellationToken).ConfigureAwait(false)))
        {
            var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
            _loadingContextObserver.OnNext(new(translation.Mapper.GetValueOrDefault("setup.creatingDb")));
            var databaseSettings = CreateDatabaseSettings(connectionInfo);
            // Built from the submitted details, because the settings file is not updated until
            // later; disposed when the method returns, after the switch.
            using var databaseServiceProvider = _databaseServiceProviderFactory.Create(databaseSettings);
            var databaseSetupService = databaseServiceProvider.GetRequiredService<DatabaseSetupService>();
            await databaseSetupService.CreateDatabaseAsync(connectionInfo, adminUsername, adminPassword, cancellationToken).ConfigureAwait(false);
            _loadingContextObserver.OnNext(new(translation.Mapper.GetValueOrDefault("setup.initializingDb")));
            // The settings file is rewritten while no provider is live, then InitializeAsync
            // builds a fresh provider from the factory.
            await _setupDatabaseServiceProviderInitializer.UninitializeAsync(cancellationToken).ConfigureAwait(false);
            await UpdateSettingsFileAsync(connectionInfo, cancellationToken).ConfigureAwait(false);
            await Task.Delay(1000, cancellationToken);
            await _setupDatabaseServiceProviderInitializer.InitializeAsync(cancellationToken).ConfigureAwait(false);
            return Urls.Index();
        }
    }

    public async Task<string> HandleExistingDatabaseAndGetNavigationUrl(
        DatabaseSetupConnectionInfo connectionInfo,
        CancellationToken cancellationToken = default)
    {
        // Throws for providers other than MsSql and PostgreSql before any lock is taken; the
        // callback persists the same details that are probed.
        var databaseSettings = CreateDatabaseSettings(connectionInfo);
        return await HandleExistingDatabaseAndGetNavigationUrl(databaseSettings, a => UpdateSettingsFileAsync(connectionInfo, a), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// General form: the settings to probe and the way to persist them are passed in, so the state
    /// check runs against a connection that is not yet saved.
    /// </summary>
    public async Task<string> HandleExistingDatabaseAndGetNavigationUrl(
        DynamicSettings databaseSettings,
        Func<CancellationToken, Task> updateSettingsFileAsync,
        CancellationToken cancellationToken = default)
    {
        using ((await _setupDatabaseServiceProviderInitializer.LockAsync(cancellationToken).ConfigureAwait(false)))
        {
            var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
            // Read before uninitializing, so a rejected database leaves the current provider
            // running.
            DatabaseState databaseState = await _databaseStateReader.GetAsync(databaseSettings, cancellationToken).ConfigureAwait(false);
            switch (databaseState)
            {
                case DatabaseState.UpToDate:
                case DatabaseState.UpgradeNeeded:
                    await _setupDatabaseServiceProviderInitializer.UninitializeAsync(cancellationToken).ConfigureAwait(false);
                    _loadingContextObserver.OnNext(new(translation.Mapper.GetValueOrDefault("setup.initializingDb")));
                    await updateSettingsFileAsync(cancellationToken).ConfigureAwait(false);
                    await Task.Delay(1000, cancellationToken);
                    await _setupDatabaseServiceProviderInitializer.InitializeAsync(cancellationToken).ConfigureAwait(false);
                    return Urls.Index();
                // Carries a translation key so ErrorMessageHelper.GetMessage can show a translated
                // message.
                case DatabaseState.IncompatibleVersion:
                    throw new UserDisplayException("setup.incompatibleDbVersion");
                // NotConfigured has no case here and so also throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(databaseState), databaseState, $"Unknown database state: {databaseState}");
            }
        }
    }

    /// <summary>
    /// Builds in-memory settings without touching the settings file; it must accept the same
    /// provider names as UpdateSettingsFileAsync for both setup flows to work.
    /// </summary>
    private DynamicSettings CreateDatabaseSettings(DatabaseSetupConnectionInfo connectionInfo) => connectionInfo.DatabaseProvider switch
    {
        "MsSql" => DynamicSettings.Empty.SetMsSqlDatabase(connectionInfo),
        "PostgreSql" => DynamicSettings.Empty.SetPostgreSqlDatabase(connectionInfo),
        _ => throw new InvalidOperationException("Invalid database provider: " + connectionInfo.DatabaseProvider)
    };

    /// <summary>
    /// Names are matched exactly, so any other value, SQLite included, throws.
    /// </summary>
    private async Task UpdateSettingsFileAsync(DatabaseSetupConnectionInfo connectionInfo, CancellationToken cancellationToken)
    {
        switch (connectionInfo.DatabaseProvider)
        {
            case "MsSql":
                await _settingsFileUpdater.SetMsSqlDatabaseAsync(connectionInfo, cancellationToken).ConfigureAwait(false);
                break;
            case "PostgreSql":
                await _settingsFileUpdater.SetPostgreSqlDatabaseAsync(connectionInfo, cancellationToken).ConfigureAwait(false);
                break;
            default:
                throw new InvalidOperationException("Invalid database provider: " + connectionInfo.DatabaseProvider);
        }
    }
}
