namespace CyveTor.Server.Plugins.Jira.Authentication.Models;

/// <summary>
/// The tokens a completed OAuth sign-in gave and, for Jira Cloud, the site signed in to.
/// </summary>
public record JiraCredentials(string? AccessToken, string? RefreshToken, string? CloudId);
