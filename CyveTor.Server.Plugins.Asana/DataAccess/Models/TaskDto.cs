using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Asana.DataAccess.Models;

/// <summary>
/// A task with the fields asked for (name, assignee); Assignee is null when nobody is assigned.
/// </summary>
public record TaskDto([property: JsonPropertyName("gid")] string Id, string Name, TaskDto.User? Assignee)
{
    public record User([property: JsonPropertyName("gid")] string Id);
}
