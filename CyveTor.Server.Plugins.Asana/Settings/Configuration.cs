namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// The OAuth app registered at Asana; without a redirect URI the server's own address is sent.
/// </summary>
public record Configuration(string ClientId, string ClientSecret, string? RedirectUri = null);
