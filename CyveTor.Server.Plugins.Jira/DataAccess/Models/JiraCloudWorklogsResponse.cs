/*
 * Body of a Cloud worklog listing, holding raw Cloud worklog DTOs.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record JiraCloudWorklogsResponse(CloudWorklogDto[] Worklogs);
