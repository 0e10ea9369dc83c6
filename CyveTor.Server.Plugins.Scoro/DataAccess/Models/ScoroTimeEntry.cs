using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// A user's time on a task from its start; no id for an entry not yet in Scoro.
/// </summary>
public record ScoroTimeEntry(int? TimeEntryId, int UserId, int EventId, DateTime StartDateTime, TimeSpanMinutes Duration)
{
    public static ScoroTimeEntry FromDto(ScoroTimeEntryDto dto) => new(dto.TimeEntryId, dto.UserId, dto.EventId, dto.StartDateTime, dto.Duration);
}
