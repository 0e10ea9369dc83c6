/*
 * Reads an Asana project, with its "gid" field mapped to Id.
 */
using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Asana.DataAccess.Models;

public record ProjectDto([property: JsonPropertyName("gid")] string Id, string Name);
