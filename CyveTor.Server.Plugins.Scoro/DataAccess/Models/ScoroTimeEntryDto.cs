using System.Text.Json.Serialization;
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// A Scoro time entry as the time entries list returns it; the duration comes as "HH:MM:SS".
/// </summary>
public record ScoroTimeEntryDto(int TimeEntryId, int EventId, int UserId,
    [property: JsonPropertyName("start_datetime")] DateTime StartDateTime, TimeSpanMinutes Duration);
