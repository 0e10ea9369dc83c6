namespace Oblatix.CyveTor.Shared.Windows;

public static class SharedWindowsHelper
{
    /// <summary>
    /// The NetBIOS name of the domain this machine is in, or the machine name when in none.
    /// </summary>
    public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
}
