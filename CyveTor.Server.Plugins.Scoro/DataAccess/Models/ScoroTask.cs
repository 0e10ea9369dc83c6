namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// A Scoro task; ProjectId is 0 for a task without a project.
/// </summary>
public record ScoroTask(int EventId, string EventName, int ProjectId)
{
    public static ScoroTask FromDto(ScoroTaskDto dto) => new(dto.EventId, dto.EventName, dto.ProjectId ?? 0);
}
