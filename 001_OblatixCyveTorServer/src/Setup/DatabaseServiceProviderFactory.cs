using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.MsSql;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling.PostgreSql;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.Databases;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup;

/// <summary>
/// The database services for the current settings, for candidate settings, or for a provider alone
/// (connection tests). The main host registers the same services in its container.
/// </summary>
public class DatabaseServiceProviderFactory(GlobalAppSettings appSettings)
{
    public ServiceProvider Create() => Create(appSettings.GetSnapshot().GetDynamicSettings());

    public ServiceProvider Create(string databaseProvider) => Create(DynamicSettings.Empty.Update("database.provider", databaseProvider));

    public ServiceProvider Create(DynamicSettings settings)
    {
        var services = new ServiceCollection();
        AddDatabaseServices(services, settings);
        return services.BuildServiceProvider();
    }

    public void AddDatabaseServices(IServiceCollection services, DynamicSettings settings)
    {
        var snapshot = new GlobalAppSettingsSnapshot(settings);
        (ISqlDatabaseProvider, ISetupDatabaseProvider?) providers = snapshot.GetDatabaseProvider() switch
        {
            "PostgreSql" => (new PostgreSqlDatabaseProvider(), new PostgreSqlSetupDatabaseProvider()),
            "MsSql" => (new MsSqlDatabaseProvider(), new MsSqlSetupDatabaseProvider()),
            _ => (new SqliteDatabaseProvider(), null)
        };
        var (databaseProvider, setupDatabaseProvider) = providers;
        var coreDatabase = databaseProvider.GetDatabase(snapshot.GetConnectionInfo(DatabaseTypes.Core));
        services.AddSingleton(appSettings);
        services.AddSingleton(databaseProvider);
        if (setupDatabaseProvider is not null) services.AddSingleton(setupDatabaseProvider);
        services.AddSingleton(coreDatabase);
        services.AddSingleton(databaseProvider.GetDatabase(snapshot.GetConnectionInfo(DatabaseTypes.Reports)));
        services.AddSingleton(new DocumentDatabase(coreDatabase));
        services.AddSingleton<DocumentDatabaseConfigurator>();
        services.AddSingleton<DatabaseInitializationService>();
        services.AddSingleton<DatabaseSettingsSource>();
        services.AddSingleton<DatabaseSetupService>();
        services.AddSingleton<UserDatabase>();
        services.AddSingleton<IUserDatabase>(provider => provider.GetRequiredService<UserDatabase>());
        services.AddSingleton<IDocumentDatabase>(provider => provider.GetRequiredService<UserDatabase>());
        services.AddSingleton<ServerRoleDatabase>();
        services.AddSingleton<IDocumentDatabase>(provider => provider.GetRequiredService<ServerRoleDatabase>());
    }
}
