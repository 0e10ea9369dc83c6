namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// The issue fields a search asks for.
/// </summary>
public static class IssueFieldsKeys
{
    public const string Summary = "summary";
    public const string Project = "project";
    public const string Assignee = "assignee";
}
