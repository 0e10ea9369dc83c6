using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.Startup;

public static class StartupHandler
{
    /// <summary>
    /// Called by each host once its services are built: records what the server runs on in the log.
    /// </summary>
    public static void OnServicesConfigured(IServiceProvider services)
    {
        var info = SystemInfo.Current;
        services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(StartupHandler).FullName!).LogInformation(
            "{Application} {Version} started at {StartTime:O} on {OperatingSystem} {Platform} ({Runtime}) as {User}, arguments: {Arguments}",
            info.ApplicationName, info.ApplicationVersionString, info.ApplicationStartTime, info.OperatingSystem, info.Platform,
            info.InstalledDotNetVersions, info.CurrentUser, info.ConfigurationArguments);
    }
}
