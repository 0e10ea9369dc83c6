namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A page of a Jira Cloud list; NextPage is the absolute address of the next one.
/// </summary>
public record JiraResponse<T>(bool IsLast, string? NextPage, T[] Values);
