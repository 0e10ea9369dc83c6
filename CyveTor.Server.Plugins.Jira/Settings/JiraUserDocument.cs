namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// A user's connected Jira account; its token writes the user's worklogs.
/// </summary>
public record JiraUserDocument(string DisplayName, string? EmailAddress, string AccountId, string? RefreshToken);
