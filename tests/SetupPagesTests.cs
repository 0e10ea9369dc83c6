/*
 * Renders the setup wizard's Blazor pages and drives them as a visitor would: it sets an input's
 * value with onchange, clicks OK with onclick, then checks the settings file, the database-backed
 * settings, the recorded navigation target and the rendered text. The constructor writes a
 * settings file that already chooses SQLite and initializes the database synchronously, so every
 * page starts from a working database. It then registers the real wizard services next to a test
 * navigation manager, a JS runtime and an ApplicationLifetime the exit test can watch. The
 * container is built through the application's own service provider factory, so the pages resolve
 * their dependencies the same way the setup host does. Each test has its own instance, folder and
 * database.
 */
using System.Reactive.Subjects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General;
using Oblatix.CyveTor.Server.Setup;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.Sqlite;
using Oblatix.CyveTor.Server.Setup.Pages;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Administrators;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Server.Tests;

/// <summary>
/// The wizard's settings pages on an initialized SQLite database, driven as a visitor does: change
/// the input, press OK.
/// </summary>
public class SetupPagesTests
{
    private readonly SettingsFileUpdater _settingsFile;
    private readonly SetupDatabaseServiceProviderInitializer _initializer;
    /// <summary>
    /// Pages navigate through this instance, and the tests read its Uri to see where a page sent
    /// the visitor.
    /// </summary>
    private readonly TestNavigationManager _navigationManager = new();
    private readonly PageRenderer _renderer;
    /// <summary>
    /// Registered as IHostApplicationLifetime, so a stop requested by a page shows up on
    /// ApplicationStopping here.
    /// </summary>
    private readonly ApplicationLifetime _lifetime = new(NullLogger<ApplicationLifetime>.Instance);

    public SetupPagesTests()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        _settingsFile = new SettingsFileUpdater(Path.Combine(folder, "CyraRelSettings.json"), true);
        // The provider is set to SQLite up front, so the initializer below can open a database
        // without going through the provider page.
        _settingsFile.SaveAsync(SettingsScope.Global, DynamicSettings.Empty.Update("dataDir", folder).Update("database.provider", "SQLite"), CancellationToken.None).Wait();
        var appSettings = new GlobalAppSettings(_settingsFile);
        _initializer = new SetupDatabaseServiceProviderInitializer(new DatabaseServiceProviderFactory(appSettings));
        // Waited on synchronously because the constructor cannot await, and the database must be
        // initialized before any page is rendered.
        _initializer.InitializeAsync(CancellationToken.None).Wait();
        // The same subject is registered below both as the observable and as the observer, so
        // whatever publishes loading changes and whatever listens share one stream.
        var loading = new Subject<LoadingContextChanged>();
        // Autofac, as SetupHost's container, so that the page gets the summaries as an array.
        var services = new ServiceCollection()
            .AddLogging()
            .AddConfigSummaries()
            .AddScoped<SetupAdministrationService>()
            .AddSingleton<IHostApplicationLifetime>(_lifetime)
            .AddSingleton<StartupServiceController>()
            .AddSingleton(_settingsFile)
            .AddSingleton(new TranslationCache(appSettings))
            .AddSingleton<LanguagesEnumerator>()
            .AddSingleton<ISetupDatabaseServiceProvider>(_initializer)
            .AddSingleton<ISetupDatabaseServiceProviderInitializer>(_initializer)
            .AddSingleton(appSettings)
            .AddSingleton(new DatabaseServiceProviderFactory(appSettings))
            .AddSingleton<DatabaseStateReader>()
            .AddSingleton<SqliteDatabaseConnectionHandler>()
            .AddSingleton<DatabaseConnectionHandler>()
            .AddScoped<DatabaseSetupState>()
            .AddSingleton<IObservable<LoadingContextChanged>>(loading)
            .AddSingleton<IObserver<LoadingContextChanged>>(loading)
            .AddSingleton<NavigationManager>(_navigationManager)
            .AddSingleton<IJSRuntime, NoJsRuntime>();
        // The application's provider factory turns the service collection into the container, as
        // set out in the comment above.
        var serviceProviderFactory = new CyveTorServiceProviderFactory();
        // Every page rendered by this renderer resolves its services from this one container, so
        // singletons such as the settings file are shared across renders within a test.
        _renderer = new PageRenderer(serviceProviderFactory.CreateServiceProvider(serviceProviderFactory.CreateBuilder(services)));
    }

    // J2: the overview shows one card per configuration summary, with the current values.
    [Fact]
    public async Task OverviewShowsACardPerConfigSummary()
    {
        // The full name avoids the bare name Index, which System also declares.
        await _renderer.RenderAsync<Oblatix.CyveTor.Server.Setup.Pages.Index.Index>();

        var text = _renderer.Text();
        // Each card's title and current value appear next to each other in the text. The values
        // follow from the constructor: SQLite as provider, no administrators yet, and the port
        // falling back to 8080.
        foreach (var card in new[] { "Database SQLite", "Authentication CyveTor Server users", "Administrators 0", "Server language English", "Port 8080", "HTTPS No" })
            Assert.Contains(card, text);
    }

    // J12: the exit page stops the wizard and tells how to start the server.
    [Fact]
    public async Task ExitPageStopsTheWizard()
    {
        await _renderer.RenderAsync<Oblatix.CyveTor.Server.Setup.Pages.Exit.Exit>();

        // The stop may come after rendering returns, so the test polls up to 50 times at 100 ms,
        // about five seconds, before asserting.
        for (var i = 0; i < 50 && !_lifetime.ApplicationStopping.IsCancellationRequested; i++) await Task.Delay(100);
        Assert.True(_lifetime.ApplicationStopping.IsCancellationRequested);
        // The page shows how to start the server as a path under the current directory.
        Assert.Contains(Path.Combine(Directory.GetCurrentDirectory(), "cyrarel"), _renderer.Text());
    }

    // J7: the add-administrator page makes a server user an administrator, then lists it; an
    // unusable password is refused with a message.
    [Fact]
    public async Task AddAdministratorPageAddsAndListsTheAdministrator()
    {
        await _renderer.RenderAsync<AddAdministrator>();
        // The trailing arguments pick the element by tag, then by an attribute name and its value.
        // Here that is the text input for the user name.
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "admin@example.com" }, "input", "type", "text");
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "short" }, "input", "type", "password");
        // The OK button is identified by its class attribute, "btn btn-green-fill".
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");
        // A five-character password is below the eight-character minimum, so the page shows the
        // message and stays where it is.
        Assert.Contains("at least 8 characters", _renderer.Text());

        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "Str0ng-pass" }, "input", "type", "password");
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");
        // A successful save sends the visitor to the overview page under the test base URI.
        Assert.Equal("http://localhost/" + Urls.Index(), _navigationManager.Uri);

        // A fresh render reloads the list, which now includes the new administrator.
        await _renderer.RenderAsync<AddAdministrator>();
        Assert.Contains("admin@example.com", _renderer.Text());
    }

    // J9: the port page writes "web.host.portNumber", which the next start listens on; a number
    // that is no port is refused. The summary reports the fallback 8080 as the default.
    [Fact]
    public async Task PortNumberPageWritesThePort()
    {
        // The summary is built directly on the same settings file, so it sees what the page
        // writes.
        var summary = new PortNumberConfigSummary(new TranslationCache(new GlobalAppSettings(_settingsFile)), _settingsFile);
        // No port is stored yet, so the summary reports the fallback as the default.
        Assert.True((await summary.GetViewModelAsync(CancellationToken.None)).IsDefaultValue);
        await _renderer.RenderAsync<PortNumber>();
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "0" }, "input", "placeholder", "8080");
        // The second change replaces the first. Both 0 and 70000 lie outside the TCP port range 1
        // to 65535.
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "70000" }, "input", "placeholder", "8080");
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");
        // The refused click wrote nothing, so the configuration still falls back to 8080.
        Assert.Equal(8080, new WebHostConfiguration(_settingsFile.GetSnapshot()).PortNumber);

        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "8095" }, "input", "placeholder", "8080");
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");

        Assert.Equal(8095, new WebHostConfiguration(_settingsFile.GetSnapshot()).PortNumber);
        Assert.Equal("http://localhost/" + Urls.Index(), _navigationManager.Uri);
        // Once a port is stored, the summary no longer marks it as the default.
        Assert.False((await summary.GetViewModelAsync(CancellationToken.None)).IsDefaultValue);
    }

    // J3: choosing SQLite again over a database of a newer version fails, and the page says why.
    [Fact]
    public async Task DatabaseProvidersPageShowsWhyTheProviderFailed()
    {
        // The SQLite reports database is marked as a newer schema version, so reselecting SQLite
        // hits the incompatible-version check.
        var reports = new SqliteDatabaseProvider().GetDatabase(_settingsFile.GetSnapshot().GetConnectionInfo(DatabaseTypes.Reports));
        await reports.ExecuteAsync("UPDATE SchemaInfo SET Version = 99", CancellationToken.None);

        await _renderer.RenderAsync<DatabaseProviders>();
        // The page has a single select, so no attribute is needed to find it.
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "SQLite" }, "select");
        // On this page the OK button carries an extra class, order-4, which is part of the match.
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill order-4");

        // On failure the page navigates to the error page with the translated message and a
        // returnUrl leading back to the provider page.
        Assert.Equal("http://localhost/error?message=The database was created by a newer version of CyveTor Server.&returnUrl=databaseProviders", _navigationManager.Uri);
    }

    // J6: the authentication page writes "CyveTor", and Windows by removing the key.
    [Fact]
    public async Task AuthenticationPageWritesTheAuthenticationType()
    {
        await _renderer.RenderAsync<Authentication>();
        // The choices are radio inputs told apart by their value attribute.
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "CyveTor" }, "input", "value", "CyveTor");
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");
        Assert.Equal("CyveTor", _settingsFile.GetSnapshot().Get<string>("web.authentication.type"));

        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "Windows" }, "input", "value", "Windows");
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");
        // Choosing Windows removes the key instead of storing a value for it.
        Assert.False(_settingsFile.GetSnapshot().GetDynamicSettings().Contains("web.authentication.type"));
    }

    // J8: the language page keeps the display language in the database, not in the settings file.
    [Fact]
    public async Task LanguagePageWritesTheDisplayLanguageToTheDatabase()
    {
        // The settings read from the initialized database provider, as opposed to the settings
        // file.
        var databaseSettings = (GlobalAppSettings)_initializer.GetService(typeof(GlobalAppSettings))!;
        // A freshly initialized database holds no display language.
        Assert.Null(databaseSettings.GetSnapshot().Get<string>("general.language"));

        await _renderer.RenderAsync<Language>();
        await _renderer.RaiseAsync("onchange", new ChangeEventArgs { Value = "en" }, "select");
        await _renderer.RaiseAsync("onclick", new MouseEventArgs(), "button", "class", "btn btn-green-fill");

        Assert.Equal("en", databaseSettings.GetSnapshot().Get<string>("general.language"));
        // The settings file has no "general" section at all after saving.
        Assert.False(_settingsFile.GetSnapshot().GetDynamicSettings().Contains("general"));
    }
}
