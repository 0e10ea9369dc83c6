/*
 * The Jira user id of a worklog's author.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record WorklogAuthor(string JiraUserId);
