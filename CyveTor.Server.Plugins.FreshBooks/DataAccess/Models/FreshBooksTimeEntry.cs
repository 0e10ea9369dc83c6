using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// A logged FreshBooks time entry of a user (its identity id) on a project or a project's service;
/// no id before it is created.
/// </summary>
public record FreshBooksTimeEntry(int? Id, int IdentityId, int ProjectId, int? ServiceId, DateTime StartedAt,
    [property: JsonPropertyName("duration")] int DurationInSeconds, bool Billable, string? Note)
{
    public bool IsLogged { get; init; } = true;
}
