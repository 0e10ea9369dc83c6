namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A Jira account; JiraUserId is the Cloud account id or the Server user key, TimeZone an IANA id.
/// </summary>
public record JiraUser(string DisplayName, string? EmailAddress, string JiraUserId, string TimeZone);
