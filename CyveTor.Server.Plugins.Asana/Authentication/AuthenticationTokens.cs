using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Asana.Authentication;

/// <summary>
/// Asana's token answer: the access token, the refresh token (only for a code) and the account
/// signed in.
/// </summary>
public record AuthenticationTokens(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("expires_in")] int ExpiresIn,
    [property: JsonPropertyName("refresh_token")] string? RefreshToken,
    [property: JsonPropertyName("data")] AuthenticationTokens.User UserData)
{
    public record User([property: JsonPropertyName("gid")] string Id, string Email);
}
