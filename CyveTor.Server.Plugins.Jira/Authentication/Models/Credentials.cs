namespace CyveTor.Server.Plugins.Jira.Authentication.Models;

/// <summary>
/// An access token for Jira's API, the refresh token it came from and, for Jira Cloud, the site.
/// </summary>
public record Credentials(string AccessToken, string? RefreshToken, string? CloudId);
