/*
 * Builds a standalone Autofac container holding the SQL database services chosen by a set of
 * settings, along with logging, the settings time provider, the scoped task runner, the
 * translation cache and the host modules. The parameterless Create reads the current global
 * settings. The string overload starts from empty settings that hold only the provider name. Both
 * end in Create(DynamicSettings), which fills a ServiceCollection through AddDatabaseServices,
 * copies it into an Autofac builder and adds further registrations after it.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.MsSql;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.PostgreSql;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Setup;

/// <summary>
/// The database services for the current settings, for candidate settings, or for a provider alone
/// (connection tests), with the user services over them. The main host registers the same
/// services in its container.
/// </summary>
public class DatabaseServiceProviderFactory(GlobalAppSettings appSettings, ILoggerFactory? loggerFactory = null)
{
    public AutofacServiceProvider Create() => Create(appSettings.GetSnapshot().GetDynamicSettings());

    /// <summary>
    /// Only the database.provider key is set, so everything else, connection info included, is read
    /// from otherwise empty settings.
    /// </summary>
    public AutofacServiceProvider Create(string databaseProvider) => Create(DynamicSettings.Empty.Update("database.provider", databaseProvider));

    public AutofacServiceProvider Create(DynamicSettings settings)
    {
        var services = new ServiceCollection();
        // This is registered before AddLogging, which adds its own ILoggerFactory only when none
        // is present, so a given factory is the one every service logs through.
        if (loggerFactory is not null) services.AddSingleton(loggerFactory);
        services.AddLogging().AddSettingsTimeProvider();
        AddDatabaseServices(services, settings);
        var builder = new ContainerBuilder();
        // Autofac resolves a single service from its last registration, so the registrations and
        // host modules added after Populate win over same-service entries copied from the
        // collection.
        builder.Populate(services);
        builder.RegisterType<ScopedTaskRunner>().As<IScopedTaskRunner>().SingleInstance();
        builder.RegisterType<TranslationCache>().SingleInstance();
        foreach (var module in ServerHost.HostModules())
            builder.RegisterModule(module);
        // The caller owns the provider; disposing it disposes the container and the singletons it
        // created.
        return new AutofacServiceProvider(builder.Build());
    }

    public void AddDatabaseServices(IServiceCollection services, DynamicSettings settings)
    {
        // The snapshot wraps the given settings rather than the global ones, so the provider name
        // and connection info come from them. The name is matched exactly, and any other value,
        // null included, selects Sqlite with no setup provider.
        var snapshot = new GlobalAppSettingsSnapshot(settings);
        (ISqlDatabaseProvider, ISetupDatabaseProvider?) providers = snapshot.GetDatabaseProvider() switch
        {
            "PostgreSql" => (new PostgreSqlDatabaseProvider(), new PostgreSqlSetupDatabaseProvider()),
            "MsSql" => (new MsSqlDatabaseProvider(), new MsSqlSetupDatabaseProvider()),
            _ => (new SqliteDatabaseProvider(), null)
        };
        var (databaseProvider, setupDatabaseProvider) = providers;
        // This is kept in a local so that one core database instance is both registered and
        // wrapped by the document database below.
        var coreDatabase = databaseProvider.GetDatabase(snapshot.GetConnectionInfo(DatabaseTypes.Core));
        // This is the global settings object passed to the factory, not the snapshot above, so
        // services that resolve it read the current settings even in a container built for
        // candidate ones.
        services.AddSingleton(appSettings);
        services.AddSingleton(databaseProvider);
        // With Sqlite no ISetupDatabaseProvider is registered, so a service that requires one
        // can't be resolved.
        if (setupDatabaseProvider is not null) services.AddSingleton(setupDatabaseProvider);
        services.AddSingleton(coreDatabase);
        services.AddSingleton(databaseProvider.GetDatabase(snapshot.GetConnectionInfo(DatabaseTypes.Reports)));
        services.AddSingleton(new DocumentDatabase(coreDatabase));
        services.AddSingleton<DocumentDatabaseConfigurator>();
        services.AddSingleton<DatabaseInitializationService>();
        services.AddSingleton<DatabaseSettingsSource>();
        services.AddSingleton<DatabaseSetupService>();
        AddDocumentDatabase<UserDatabase>(services);
        // These forwarders resolve the UserDatabase singleton, so the concrete type, IUserDatabase
        // and IObservable<UserSaved> share one instance and subscribers see saves made through any
        // of them.
        services.AddSingleton<IUserDatabase>(provider => provider.GetRequiredService<UserDatabase>());
        services.AddSingleton<IObservable<UserSaved>>(provider => provider.GetRequiredService<UserDatabase>());
        AddDocumentDatabase<ServerRoleDatabase>(services);
        AddDocumentDatabase<TeamDatabase>(services);
        services.AddSingleton<IObservable<TeamSaved>>(provider => provider.GetRequiredService<TeamDatabase>());
        AddDocumentDatabase<TimelineService>(services);
        services.AddSingleton<ITimelineService>(provider => provider.GetRequiredService<TimelineService>());
        AddDocumentDatabase<NotificationService>(services);
        AddDocumentDatabase<AssignmentUpdaterFactory>(services);
        AddDocumentDatabase<CategoryDatabase>(services);
        AddDocumentDatabase<LeaveDatabase>(services);
        AddDocumentDatabase<LeaveTypeDatabase>(services);
        AddDocumentDatabase<AnnualLeaveDatabase>(services);
        AddDocumentDatabase<ActivityReportDatabase>(services);
        services.AddSingleton<IActivityReportDatabase>(provider => provider.GetRequiredService<ActivityReportDatabase>());
        AddDocumentDatabase<TimelineEnvironmentDatabase>(services);
        AddDocumentDatabase<ScreenshotsDatabase>(services);
    }

    /// <summary>
    /// Registers T as a singleton and adds a forwarder to it under IDocumentDatabase. Resolving all
    /// IDocumentDatabase services therefore yields each database once, in the order of these calls,
    /// as the same instance resolved by its own type.
    /// </summary>
    private static void AddDocumentDatabase<T>(IServiceCollection services) where T : class, IDocumentDatabase
    {
        services.AddSingleton<T>();
        services.AddSingleton<IDocumentDatabase>(provider => provider.GetRequiredService<T>());
    }
}
