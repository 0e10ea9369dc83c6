using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// Scoro's answer to every call: "OK" or "ERROR", the status code and the data.
/// </summary>
public record ScoroResponse<T>(string? Status, [property: JsonPropertyName("statusCode")] int StatusCode, T? Data);
