namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A user as Jira sends it (myself, user, a worklog's author): accountId on Cloud, key on Server.
/// </summary>
public record JiraUserDto(string? AccountId, string? Key, string? DisplayName, string? EmailAddress, string? TimeZone)
{
    public string JiraUserId => AccountId ?? Key!;

    public static JiraUser ToJiraUser(JiraUserDto dto) => new(dto.DisplayName ?? dto.JiraUserId, dto.EmailAddress, dto.JiraUserId, dto.TimeZone ?? "UTC");
}
