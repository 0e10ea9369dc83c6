namespace Oblatix.CyveTor.Shared.ComputerUsage;

/// <summary>
/// The group keys of the computer-usage timeline, with the names and colours they are shown by.
/// </summary>
public static class ComputerUsageKeys
{
    public const string Active = "Active";
    public const string Away = "Away";
    public const string SessionLocked = "SessionLocked";
    public const string PowerOff = "PowerOff";

    public static readonly string[] All = [Active, Away, SessionLocked, PowerOff];

    public static string GetDisplayName(string key) => key switch
    {
        SessionLocked => "Session locked",
        PowerOff => "Power off",
        _ => key
    };

    public static string GetColor(string key) => key switch
    {
        Active => "4caf50",
        Away => "ffc107",
        SessionLocked => "9e9e9e",
        _ => "616161"
    };
}
