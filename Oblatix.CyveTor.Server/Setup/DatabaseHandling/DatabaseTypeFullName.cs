namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// The default names of the core and reports databases.
/// </summary>
public static class DatabaseTypeFullName
{
    public const string CyveTorCore = "CyveTorCore";

    public const string CyveTorReports = "CyveTorReports";
}
