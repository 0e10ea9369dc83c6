/*
 * Drives the setup wizard's database steps straight through its services, with no pages involved.
 * Each test gets a fresh instance, because xUnit builds one per test, so each one starts from a
 * new temporary folder whose settings file names only the data folder and no database provider.
 * The factory builds database service providers from settings. The initializer holds the provider
 * the wizard ends up using, and the state reader reports what the configured databases look like.
 * The connection handler combines them: it writes the settings file, initializes the provider and
 * returns the next page's URL. Tests call the handler as the pages would, then check the settings
 * file, the initializer and the reported state.
 */
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using Oblatix.CyveTor.Server.Setup;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.PostgreSql;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.Sqlite;
using Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;

namespace CyveTor.Server.Tests;

/// <summary>
/// The wizard's database steps, through the services SetupHost registers. The PostgreSQL cases use
/// the local server that .ci/run starts (administrator "postgres").
/// </summary>
public class SetupDatabaseTests
{
    /// <summary>
    /// The administrator password for the PostgreSQL cases comes from an environment variable, with
    /// a built-in fallback when it is unset.
    /// </summary>
    private static readonly string AdminPassword = Environment.GetEnvironmentVariable("CYVETOR_TEST_POSTGRES_PASSWORD") ?? "postgres";

    private readonly SettingsFileUpdater _settingsFile;
    private readonly SetupDatabaseServiceProviderInitializer _initializer;
    private readonly DatabaseStateReader _stateReader;
    /// <summary>
    /// Every test acts through this handler. It shares the factory, initializer, settings file and
    /// state reader with the fields above, so the tests can inspect whatever it changed.
    /// </summary>
    private readonly DatabaseConnectionHandler _handler;
    private readonly DatabaseServiceProviderFactory _factory;

    public SetupDatabaseTests()
    {
        // A new temporary folder per test keeps settings files and SQLite database files from one
        // test out of the others.
        var folder = Directory.CreateTempSubdirectory().FullName;
        _settingsFile = new SettingsFileUpdater(Path.Combine(folder, "CyraRelSettings.json"), true);
        // The constructor cannot await, so the save is waited on synchronously. The file has to
        // hold the data folder before any of the services below are built on it.
        _settingsFile.SaveAsync(SettingsScope.Global, DynamicSettings.Empty.Update("dataDir", folder), CancellationToken.None).Wait();
        var appSettings = new GlobalAppSettings(_settingsFile);
        var translationCache = new TranslationCache(appSettings);
        // One subject carries loading notifications for both handlers, and nothing in these tests
        // subscribes to it.
        var loading = new Subject<LoadingContextChanged>();
        _factory = new DatabaseServiceProviderFactory(appSettings);
        _initializer = new SetupDatabaseServiceProviderInitializer(_factory);
        _stateReader = new DatabaseStateReader(_factory, appSettings);
        // The SQLite path has its own handler, which the main handler receives. The main handler
        // also receives the initializer in two constructor positions.
        var sqlite = new SqliteDatabaseConnectionHandler(_initializer, _settingsFile, translationCache, loading);
        _handler = new DatabaseConnectionHandler(_factory, _initializer, _initializer, _settingsFile, sqlite, _stateReader, translationCache, loading);
    }

    // J3: choosing SQLite writes the provider, creates both database files with the schema and
    // initializes them; the settings beyond the file are then kept in the database.
    [Fact]
    public async Task SqliteChosenCreatesAndInitializesTheDatabase()
    {
        // A settings file without a provider is reported as not configured.
        Assert.Equal(DatabaseState.NotConfigured, await _stateReader.GetAsync());

        // Success is signalled by the returned URL being the overview page.
        Assert.Equal(Urls.Index(), await _handler.HandleDatabaseProviderSelectedAndGetNavigationUrlAsync("SQLite", false));

        Assert.True(_initializer.IsInitialized);
        Assert.Equal("SQLite", _settingsFile.GetSnapshot().GetDatabaseProvider());
        // The file path is read from the reports connection string the handler wrote, so the
        // database file must exist where that string points.
        Assert.True(File.Exists(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(_settingsFile.GetSnapshot().GetConnectionInfo(DatabaseTypes.Reports).ConnectionString).DataSource));
        Assert.Equal(DatabaseState.UpToDate, await _stateReader.GetAsync());
        // This GlobalAppSettings comes from the initialized database provider and is a different
        // instance from the file-backed one built in the constructor.
        var appSettings = (GlobalAppSettings)_initializer.GetService(typeof(GlobalAppSettings))!;
        // The updater is disposed only after the commit, so the language is saved before the
        // snapshot is read.
        using (var updater = await appSettings.GetUpdaterAsync())
        {
            updater.SetDisplayLanguage("de");
            await updater.CommitAsync();
        }
        Assert.Equal("de", appSettings.GetSnapshot().GetDisplayLanguage());
        // The language is absent from the settings file, which shows it was kept only in the
        // database.
        Assert.Null(_settingsFile.GetSnapshot().Get<string>("general.language"));
    }

    // J4: new PostgreSQL databases from the administrator's credentials, owned by the application
    // login, which the settings file then names; a password with ";" stays one value.
    [Fact]
    public async Task NewPostgreSqlDatabasesAreCreatedFromAdministratorCredentials()
    {
        var info = NewConnectionInfo("app;secret");

        // The administrator login is used only to create the databases. The stored connection
        // strings use the application login from the connection info.
        Assert.Equal(Urls.Index(), await _handler.HandleCreateDatabaseAndGetNavigationUrl(info, "postgres", AdminPassword));

        Assert.True(_initializer.IsInitialized);
        Assert.Equal("PostgreSql", _settingsFile.GetSnapshot().GetDatabaseProvider());
        // The username is read back through Npgsql's own parser, which checks that the stored
        // string still parses into the intended parts even though the password contains a
        // separator.
        Assert.Equal("cyvetoruser", new NpgsqlConnectionStringBuilder(_settingsFile.GetSnapshot().Get<string>("reporting.database.connectionString")).Username);
        Assert.Equal(DatabaseState.UpToDate, await _stateReader.GetAsync());
    }

    // J5: existing databases are taken only when usable: a wrong password and a newer schema are
    // refused and leave the settings file as it was.
    [Fact]
    public async Task ExistingPostgreSqlDatabasesAreAcceptedOnlyWhenUsable()
    {
        // The databases are created directly through a provider built for this connection info,
        // bypassing the handler, so the settings file still names no provider afterwards.
        var info = NewConnectionInfo("app-secret");
        using (var provider = _factory.Create(DynamicSettings.Empty.SetPostgreSqlDatabase(info)))
            await ((DatabaseSetupService)provider.GetService(typeof(DatabaseSetupService))!).CreateDatabaseAsync(info, "postgres", AdminPassword, CancellationToken.None);

        // A wrong password fails at the server, and the PostgresException reaches the caller
        // unwrapped.
        await Assert.ThrowsAsync<PostgresException>(() => _handler.HandleExistingDatabaseAndGetNavigationUrl(info with { Password = "wrong" }));
        // The failed attempt wrote nothing, so the provider is still absent.
        Assert.Null(_settingsFile.GetSnapshot().GetDatabaseProvider());

        Assert.Equal(Urls.Index(), await _handler.HandleExistingDatabaseAndGetNavigationUrl(info));
        Assert.True(_initializer.IsInitialized);
        // The accepted connection info is now in the settings file, and its core connection string
        // names the core database.
        Assert.Equal(info.CoreDatabaseName, new NpgsqlConnectionStringBuilder(_settingsFile.GetSnapshot().Get<string>("database.connectionString")).Database);

        // Swapping the two names means the database whose version is raised below is the one
        // offered as the core database.
        var newer = info with { CoreDatabaseName = info.ReportsDatabaseName, ReportsDatabaseName = info.CoreDatabaseName };
        // A direct connection to the original reports database is built from the reporting
        // connection string that SetPostgreSqlDatabase produces for the same info.
        var reports = new PostgreSqlDatabaseProvider().GetDatabase(new SqlConnectionInfo(null, "PostgreSql", DynamicSettings.Empty.SetPostgreSqlDatabase(info).Get<string>("reporting.database.connectionString")!, null, null));
        await reports.ExecuteAsync("UPDATE SchemaInfo SET Version = 99", CancellationToken.None);
        // An incompatible version is reported as a UserDisplayException carrying a translation
        // key, not as a database error.
        var refused = await Assert.ThrowsAsync<UserDisplayException>(() => _handler.HandleExistingDatabaseAndGetNavigationUrl(newer));
        Assert.Equal("setup.incompatibleDbVersion", refused.TranslationKey);
        // The refusal left the earlier, accepted core database in the settings file.
        Assert.Equal(info.CoreDatabaseName, new NpgsqlConnectionStringBuilder(_settingsFile.GetSnapshot().Get<string>("database.connectionString")).Database);
    }

    // J13: after an installer upgrade, a SQL Server connection string that fails is given
    // TrustServerCertificate once; one that already names it is left alone.
    [Fact]
    public async Task MsiUpgradePatchesFailingSqlServerConnectionStrings()
    {
        // Connections to this port are expected to fail, and the two-second timeout keeps each
        // failing attempt short. The core string does not name TrustServerCertificate, so it is
        // the one to be patched.
        const string core = "Server=localhost,1; Database=CyveTorCore; User Id=cyvetoruser; Password=p; Connect Timeout=2";
        // The reports string already names TrustServerCertificate, even though it is False, so it
        // must be left exactly as written.
        const string reports = "Server=localhost,1; Database=CyveTorReports; TrustServerCertificate=False; Connect Timeout=2";
        // Both strings are written straight into the settings file under the MsSql provider, as an
        // earlier installation would have left them.
        await _settingsFile.SetDatabaseAsync(DynamicSettings.Empty.SetDatabase("MsSql", core, reports), CancellationToken.None);
        var upgrade = new MsiUpgradeService(_factory, _settingsFile, NullLogger<MsiUpgradeService>.Instance);

        await upgrade.ExecuteAsync();
        // A second run must not append the option again, because the patched string now names it.
        await upgrade.ExecuteAsync();

        // The patch appends "; TrustServerCertificate=True;" to the unchanged original string.
        Assert.Equal(core + "; TrustServerCertificate=True;", _settingsFile.GetSnapshot().Get<string>("database.connectionString"));
        Assert.Equal(reports, _settingsFile.GetSnapshot().Get<string>("reporting.database.connectionString"));
    }

    /// <summary>
    /// Gives each call its own pair of database names on the shared server, while the application
    /// login stays the same.
    /// </summary>
    private static DatabaseSetupConnectionInfo NewConnectionInfo(string password)
    {
        // The "N" format is 32 hex digits without hyphens. Keeping the first 12 is enough to make
        // collisions between runs unlikely.
        var suffix = Guid.NewGuid().ToString("N")[..12];
        return new DatabaseSetupConnectionInfo("PostgreSql", "localhost:5432", "cyvetoruser", password, "cyvetor_core_" + suffix, "cyvetor_reports_" + suffix);
    }
}
