using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Setup;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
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

        // The wizard runs when asked for, for the upgrade step, and while no database is configured.
        if (startupArguments.Setup || startupArguments.MsiUpgrade || appSettings.GetSnapshot().GetDatabaseProvider() is null)
            return SetupHost.Start(startupArguments, appSettings, fileLoggerWriter) ? 0 : 1;

        ServerHost.Build(startupArguments, appSettings, fileLoggerWriter).Run();
        return 0;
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
