/*
 * Prints a dashed rule, then a line with the application name, version and operating system. The
 * footer prints the same rule again, so both ends come from one constant.
 */
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Shared.ConsoleWriting;

/// <summary>
/// The lines that frame the server's start output.
/// </summary>
public static class ServerConsole
{
    private const string Line = "------------------------------------------------------------";

    public static void PrintHeader()
    {
        Console.WriteLine(Line);
        Console.WriteLine($"{SystemInfo.Current.ApplicationName} {SystemInfo.Current.ApplicationVersionString} on {SystemInfo.Current.OperatingSystem}");
    }

    public static void PrintFooter() => Console.WriteLine(Line);
}
