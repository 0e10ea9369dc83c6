/*
 * A Scoro project, id and optional name, built field for field from ScoroProjectDto.
 */
namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

public record ScoroProject(int ProjectId, string? ProjectName)
{
    public static ScoroProject FromDto(ScoroProjectDto dto) => new(dto.ProjectId, dto.ProjectName);
}
