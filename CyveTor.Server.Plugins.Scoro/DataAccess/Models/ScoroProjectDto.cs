/*
 * Project id and optional name, copied unchanged by ScoroProject.FromDto.
 */
namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

public record ScoroProjectDto(int ProjectId, string? ProjectName);
