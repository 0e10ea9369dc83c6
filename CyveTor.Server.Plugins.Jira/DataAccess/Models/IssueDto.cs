namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// An issue of a JQL search, with the fields asked for.
/// </summary>
public record IssueDto(string Id, string Key, IssueDto.IssueFields? Fields)
{
    public record IssueFields(string? Summary);

    public static Issue ToIssue(IssueDto dto) => new(dto.Id, dto.Key, dto.Fields?.Summary);
}
