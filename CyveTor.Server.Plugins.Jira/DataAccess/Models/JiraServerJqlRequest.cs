/*
 * Body of an offset-paged Server JQL search: start index, page size, query, fields.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record JiraServerJqlRequest(int StartAt, int MaxResults, string Jql, string[] Fields);
