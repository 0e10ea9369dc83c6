/*
 * Body of one Cloud JQL search page; the token is null for the first page.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record JiraCloudJqlRequest(string Jql, int MaxResults, string[] Fields, string? NextPageToken = null);
