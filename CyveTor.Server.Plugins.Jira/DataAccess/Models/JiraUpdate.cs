namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// One change to a worklog: Before null adds After, After null deletes Before.
/// </summary>
public record JiraUpdate(Worklog? Before, Worklog? After);
