namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// The OAuth application and the Jira to connect to: Jira Cloud, or the Jira Server at ServerUrl.
/// RedirectUri null means the address of the request that starts the sign-in.
/// </summary>
public record Configuration(string ClientId, string ClientSecret, bool IsCloud, string? ServerUrl, string? RedirectUri);
