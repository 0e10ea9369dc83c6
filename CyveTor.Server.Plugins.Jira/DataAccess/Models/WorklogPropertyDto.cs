namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// An entity property of a Jira Cloud worklog; CyveTor marks the worklogs it writes with one.
/// </summary>
public record WorklogPropertyDto(string Key, object? Value)
{
    public const string CyveTorKey = "CyveTor";

    public static readonly WorklogPropertyDto CyveTorSource = new(CyveTorKey, new { source = "CyveTor" });

    public bool IsCyveTorSource() => Key == CyveTorKey;
}
