namespace Oblatix.CyveTor.Shared.AppSettings;

public static class SettingsScopes
{
    public static readonly SettingsScope[] Global = [SettingsScope.Global];

    /// <summary>
    /// The user's layer over the global one; updates go to the user's layer.
    /// </summary>
    public static SettingsScope[] User(int userId) => [SettingsScope.Global, new("User", userId.ToString())];

    public static SettingsScope[] UserOnly(int userId) => [new("User", userId.ToString())];
}
