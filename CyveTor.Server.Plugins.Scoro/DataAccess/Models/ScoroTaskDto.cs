namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// A Scoro task (an event) as the tasks list returns it; a task without a project has none or 0.
/// </summary>
public record ScoroTaskDto(int EventId, string EventName, int? ProjectId);
