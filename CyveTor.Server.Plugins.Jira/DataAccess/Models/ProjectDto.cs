namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A project of Jira Cloud's project search; the search lists only projects the user may browse.
/// </summary>
public record ProjectDto(string Id, string Name, string Key)
{
    public static Project ToProject(ProjectDto dto) => new(dto.Id, dto.Name, dto.Key, true);
}
