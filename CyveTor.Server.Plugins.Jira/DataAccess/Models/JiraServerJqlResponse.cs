/*
 * One page of a Server JQL search, with the total hit count for paging.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record JiraServerJqlResponse(int Total, int MaxResults, IssueDto[] Issues);
