namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A page of a Jira Cloud search; no token on the last page.
/// </summary>
public record JiraCloudJqlResponse(IssueDto[] Issues, string? NextPageToken);
