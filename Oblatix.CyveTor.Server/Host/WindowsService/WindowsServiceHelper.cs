/*
 * Installs, uninstalls, starts, stops and queries the Windows service that runs this server. It
 * uses ServiceController for status, start and stop, and sc.exe for creating and deleting the
 * service.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Host.WindowsService;

/// <summary>
/// The Windows service "CyveTor Server" that runs this executable.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsServiceHelper
{
    private const string ServiceName = "CyveTor Server";

    public static bool IsInstalled() => ServiceController.GetServices().Any(service => service.ServiceName == ServiceName);

    public static bool IsRunning()
    {
        using var service = new ServiceController(ServiceName);
        // ServiceController throws when no service of that name exists, so IsInstalled is the
        // check to make first.
        return service.Status == ServiceControllerStatus.Running;
    }

    public static void Start()
    {
        using var service = new ServiceController(ServiceName);
        service.Start();
        // Waits up to one minute and throws a timeout exception if the service has not reached the
        // state by then.
        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
    }

    public static void Stop()
    {
        using var service = new ServiceController(ServiceName);
        service.Stop();
        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
    }

    public static bool Install()
        => RunServiceControl($"create \"{ServiceName}\" binPath= \"{Path.ChangeExtension(MainAssembly.Current.Location, ".exe")}\" start= auto");

    public static bool Uninstall() => RunServiceControl($"delete \"{ServiceName}\"");

    private static bool RunServiceControl(string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo("sc.exe", arguments) { CreateNoWindow = true, UseShellExecute = false })!;
        process.WaitForExit();
        // Blocks until sc.exe exits; success means exit code 0 and nothing else.
        return process.ExitCode == 0;
    }
}
