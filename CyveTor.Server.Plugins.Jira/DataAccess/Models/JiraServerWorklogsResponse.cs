/*
 * Body of a Server worklog listing, holding raw Server worklog DTOs.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record JiraServerWorklogsResponse(ServerWorklogDto[] Worklogs);
