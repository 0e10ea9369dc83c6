using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Server.Setup;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;

namespace Oblatix.CyveTor.Server;

public static class Program
{
    public static int Main(string[] args)
    {
        var startupArguments = ServerStartupArguments.Parse(args);
        var appSettings = LoadAppSettings();
        var fileLoggerWriter = new FileLoggerWriter(Path.Combine(appSettings.GetSnapshot().DataDir(), "Logs"));

        if (startupArguments.AddAdministrator is [var username, var password])
            return AddAdministrator(appSettings, username, password);

        // The wizard runs when asked for, for the upgrade step, and while no database is configured.
        if (startupArguments.Setup || startupArguments.MsiUpgrade || appSettings.GetSnapshot().GetDatabaseProvider() is null)
            return SetupHost.Start(startupArguments, appSettings, fileLoggerWriter) ? 0 : 1;

        ServerHost.Build(startupArguments, appSettings, fileLoggerWriter).Run();
        return 0;
    }

    /// <summary>
    /// Makes the user, created or updated with the password, an administrator of the configured
    /// database, as the wizard's page does, and tells so on the console.
    /// </summary>
    private static int AddAdministrator(GlobalAppSettings appSettings, string username, string password)
    {
        if (appSettings.GetSnapshot().GetDatabaseProvider() is null)
        {
            ConsoleWriter.Write(ConsoleWriterEntryType.Error, "No database is configured yet: run setup first.");
            return 1;
        }

        using var services = new DatabaseServiceProviderFactory(appSettings).Create();
        ServerHost.InitializeDatabase(services, appSettings);
        var result = services.GetRequiredService<ISecurityService>()
            .AddAdministratorAsync(username, password, true, true, CancellationToken.None).GetAwaiter().GetResult();
        return result == AddAdministratorResult.Created ? 0 : 1;
    }

    /// <summary>
    /// CyraRelSettings.json beside the executable, then the one in the data folder it names.
    /// </summary>
    private static GlobalAppSettings LoadAppSettings()
    {
        var settingsFile = new SettingsFileUpdater(Paths.GetAbsolutePath("CyraRelSettings.json"), false);
        var dataDirSettingsFile = new SettingsFileUpdater(Path.Combine(settingsFile.GetSnapshot().DataDir(), "CyraRelSettings.json"), true);
        return new GlobalAppSettings(settingsFile, dataDirSettingsFile);
    }
}
