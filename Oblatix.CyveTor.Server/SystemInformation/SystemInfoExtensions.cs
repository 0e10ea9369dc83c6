/*
 * Builds a new SystemInfo that carries the given version together with the start time, arguments,
 * platform, user and other values read from the original.
 */
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.SystemInformation;

public static class SystemInfoExtensions
{
    /// <summary>
    /// Leaves the original untouched; the arguments are positional, so their order must follow the
    /// SystemInfo constructor.
    /// </summary>
    public static SystemInfo WithVersion(this SystemInfo systemInfo, Version version)
    {
        return new SystemInfo(
            systemInfo.ApplicationStartTime,
            systemInfo.CommandLineArguments,
            systemInfo.ConfigurationArguments,
            systemInfo.OperatingSystem,
            systemInfo.Platform,
            systemInfo.RuntimeIdentifier,
            systemInfo.TargetRuntimeIdentifier,
            systemInfo.DeviceSystemName,
            systemInfo.CurrentUser,
            systemInfo.InstalledDotNetVersions,
            systemInfo.ApplicationName,
            version);
    }
}
