namespace CyveTor.Server.Plugins.FreshBooks.Settings;

/// <summary>
/// The FreshBooks OAuth app (the client secret stored encrypted).
/// </summary>
public record Configuration(string ClientId, string ClientSecret);
