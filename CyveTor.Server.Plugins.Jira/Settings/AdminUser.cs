namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// The Jira account the administrator connected; its token reads projects and issues.
/// </summary>
public record AdminUser(string Username, string RefreshToken, string? CloudId, string JiraUserId);
