using System.Text.Json.Serialization;
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// The "request" of a time entry's create or modify call; the id goes into the modify call's path.
/// </summary>
public record ScoroTimeEntryRequest([property: JsonIgnore] int? TimeEntryId, int EventId, int UserId,
    [property: JsonPropertyName("start_datetime")] DateTime StartDateTime, TimeSpanMinutes Duration)
{
    public static ScoroTimeEntryRequest CreateFromTimeEntry(ScoroTimeEntry timeEntry)
        => new(timeEntry.TimeEntryId, timeEntry.EventId, timeEntry.UserId, timeEntry.StartDateTime, timeEntry.Duration);
}
