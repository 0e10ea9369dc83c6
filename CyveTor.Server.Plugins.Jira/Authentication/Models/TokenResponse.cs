using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Jira.Authentication.Models;

/// <summary>
/// The answer of Jira's OAuth token endpoint.
/// </summary>
public record TokenResponse(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("refresh_token")] string? RefreshToken,
    [property: JsonPropertyName("expires_in")] int ExpiresIn);
