/*
 * Captures the process's host and runtime facts once, in the static Current, when the type is
 * first initialized. The record's other members are derived from those captured values.
 */
using System.Runtime.InteropServices;

namespace Oblatix.CyveTor.Shared.SystemInformation;

/// <summary>
/// What the server runs on and as, read once at start.
/// </summary>
public record SystemInfo(
    DateTime ApplicationStartTime,
    string[] CommandLineArguments,
    string ConfigurationArguments,
    string OperatingSystem,
    string Platform,
    string RuntimeIdentifier,
    string TargetRuntimeIdentifier,
    string DeviceSystemName,
    string CurrentUser,
    string InstalledDotNetVersions,
    string ApplicationName,
    Version ApplicationVersion)
{
    /// <summary>
    /// ApplicationStartTime is the UTC moment the type was initialized. Skip(1) drops the program
    /// path from the arguments, and both runtime identifier fields get the same value.
    /// </summary>
    public static SystemInfo Current { get; } = new(
        DateTime.UtcNow,
        Environment.GetCommandLineArgs().Skip(1).ToArray(),
        string.Join(" ", Environment.GetCommandLineArgs().Skip(1)),
        RuntimeInformation.OSDescription,
        RuntimeInformation.OSArchitecture.ToString(),
        RuntimeInformation.RuntimeIdentifier,
        RuntimeInformation.RuntimeIdentifier,
        Environment.MachineName,
        Environment.UserName,
        RuntimeInformation.FrameworkDescription,
        MainAssembly.Current.GetName().Name!,
        MainAssembly.Current.GetName().Version!);

    public string ApplicationVersionString => ApplicationVersion.ToString(3);

    /// <summary>
    /// The System prefix is needed because the record's own OperatingSystem property hides the type
    /// name.
    /// </summary>
    public bool IsWindows() => System.OperatingSystem.IsWindows();
}
