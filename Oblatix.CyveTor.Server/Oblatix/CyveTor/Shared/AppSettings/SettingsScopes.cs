namespace Oblatix.CyveTor.Shared.AppSettings;

public static class SettingsScopes
{
    private static readonly AsyncLocal<SettingsScope[]?> CurrentScopes = new();

    public static readonly SettingsScope[] Global = [SettingsScope.Global];

    /// <summary>
    /// The scopes of the current user context (see IUserContextScopeFactory), else the global one;
    /// snapshots and updaters asked for without scopes use them.
    /// </summary>
    public static SettingsScope[] Current
    {
        get => CurrentScopes.Value ?? Global;
        set => CurrentScopes.Value = value;
    }

    /// <summary>
    /// The user's layer over the global one; updates go to the user's layer.
    /// </summary>
    public static SettingsScope[] User(int userId) => [SettingsScope.Global, new("User", userId.ToString())];

    public static SettingsScope[] UserOnly(int userId) => [new("User", userId.ToString())];
}
