/*
 * Builds the web application in a fixed order: first the container and host, then the services,
 * then the built app. The app's database is initialized and its plugins loaded before the
 * middleware pipeline is set up. Autofac supplies the container from HostModules plus the UI,
 * client, client-settings and UI-handler registrations. With Autofac a later registration of the
 * same service wins, so the order in HostModules decides between modules that register the same
 * type. Startup services run only once the returned app starts, through the hosted
 * StartupServicesRunner, so they find an initialized database.
 */
using Autofac;
using Autofac.Core;
using Oblatix.CyveTor.Server.AppInsights;
using Oblatix.CyveTor.Server.AutoTags;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Client;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientStates;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.CyveTor.Server.DataProtection;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Server.Reporting.ReportQueries;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Setup;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Ui;
using Oblatix.CyveTor.Server.UiHandlers;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.TimeProviders;
using Microsoft.FeatureManagement;

namespace Oblatix.CyveTor.Server.Hosting;

/// <summary>
/// The main web host: the server's services, controllers and startup services.
/// </summary>
public static class ServerHost
{
    public static WebApplication Build(ServerStartupArguments startupArguments, GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
    {
        var webHostConfiguration = new WebHostConfiguration(appSettings.GetSnapshot());
        // A port from the startup arguments takes precedence over the configured one.
        var port = startupArguments.Port ?? webHostConfiguration.PortNumber.ToString();
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = startupArguments.CommandLineArguments,
            ContentRootPath = Path.GetDirectoryName(MainAssembly.Current.Location)
        });
        ServerConsole.PrintHeader();

        builder.Host.UseServiceProviderFactory(new CyveTorServiceProviderFactory());
        builder.Host.ConfigureContainer<ContainerBuilder>(
            cb => AutofacConfiguratorFactory.Create(appSettings, startupArguments).ConfigureBuilder(cb.RegisterUi().RegisterClient().RegisterClientSettings(appSettings.GetSnapshot()).RegisterUiHandlers(), HostModules()));
        // On Windows the server listens through HTTP.sys, whose HTTPS certificate is the one the
        // setup wizard binds to the port; it reports to the service manager when run as a service.
        builder.Host.UseWindowsService();
        if (OperatingSystem.IsWindows())
            builder.WebHost.UseHttpSys();
        // The + binds every host name on the port; the protocol comes from the web host
        // configuration.
        builder.WebHost.UseUrls(webHostConfiguration.Protocol + "://+:" + port);
        // Inserted at index 0, this source has the lowest precedence, so the appsettings files,
        // environment variables and command line override any key it shares with them.
        builder.Configuration.Sources.Insert(0, new GlobalAppSettingsConfigurationSource(appSettings));
        builder.Logging.AddFileLogger(fileLoggerWriter);

        builder.Services.AddSettingsTimeProvider();
        new DatabaseServiceProviderFactory(appSettings).AddDatabaseServices(builder.Services, appSettings.GetSnapshot().GetDynamicSettings());
        // Telemetry is sent only where the settings give "ApplicationInsights.ConnectionString".
        builder.Services.AddApplicationInsightsTelemetry();
        builder.Services.Configure<AppInsightsSamplingSettings>(builder.Configuration.GetSection("ApplicationInsights:Sampling"));
        builder.Services.AddServerAuthentication(appSettings.GetSnapshot());
        builder.Services.AddServerDataProtection(appSettings, fileLoggerWriter);
        // Every controller action passes through ExceptionStatusFilter, controllers are discovered
        // in the main assembly, and JSON is read and written with Newtonsoft.Json.
        builder.Services.AddControllers(options => options.Filters.Add<ExceptionStatusFilter>())
            .AddApplicationPart(MainAssembly.Current)
            .AddNewtonsoftJson();
        builder.Services.AddFeatureManagement();
        builder.Services.AddHttpClient();
        // A single state object that StartupServicesRunner writes and any service taking it can
        // read.
        builder.Services.AddSingleton<StartupServicesStateAccessor>();
        builder.Services.AddHostedService<StartupServicesRunner>();

        var app = builder.Build();
        // These steps run synchronously inside Build, before any request is served; plugins load
        // only after the database is initialized.
        StartupHandler.OnServicesConfigured(app.Services);
        InitializeDatabase(app.Services, appSettings);
        app.Services.GetRequiredService<PluginLoadService>().LoadPlugins();

        app.ConfigureAppInsights();
        // Middleware runs in the order added. Authentication follows routing, so the endpoint's
        // authorization metadata is known, and it precedes the client-context middleware, the ETag
        // middleware and the controllers.
        app.UseRouting();
        app.UseUi();
        app.UseServerAuthentication();
        app.UseMiddleware<ClientContextMiddleware>();
        app.UseMiddleware<AddClientSettingsEtagMiddleware>();
        app.UsePluginStaticFiles();
        app.MapControllers();

        ServerConsole.PrintFooter();
        // Printed only once the server is actually listening, with localhost in place of the +
        // binding.
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Listening on: {webHostConfiguration.Protocol}://localhost:{port}"));
        return app;
    }

    /// <summary>
    /// The configured database is initialised as the setup wizard does it, before any service reads
    /// it; from then on the settings beyond the settings file are kept in the database.
    /// </summary>
    internal static void InitializeDatabase(IServiceProvider services, GlobalAppSettings appSettings)
    {
        // Each call blocks until done, since this runs inside the synchronous Build: the database
        // first, then the document database, then the settings read from it.
        services.GetRequiredService<DatabaseInitializationService>().InitializeAsync().GetAwaiter().GetResult();
        services.GetRequiredService<DocumentDatabaseConfigurator>().EnsureConfigured();
        var databaseSettingsSource = services.GetRequiredService<DatabaseSettingsSource>();
        databaseSettingsSource.RefreshAsync(CancellationToken.None).GetAwaiter().GetResult();
        // The source is handed over only after its first refresh has completed.
        appSettings.SetSourceUpdater(databaseSettingsSource);
    }

    /// <summary>
    /// The server's Autofac modules, for the main host and the database service providers.
    /// </summary>
    internal static IEnumerable<IModule> HostModules() =>
    [
        new SecurityModule(), new UsersModule(), new LeaveModule(), new ClientStatesModule(), new GeneralSettingsModule(), new CyraRelModule(),
        new PluginsModule(),
        new WorkFreeDaysModule(),
        new TeamsModule(),
        new TimelinesModule(), new MyTimelinesModule(),
        new TagsModule(), new TagCombinationListsModule(),
        new AutoTagsModule(),
        new WorkTimeReportsModule(),
        new ProductivityAndCategoriesModule(),
        new MailingModule(),
    ];
}
