namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// The Scoro user a server user signed in as, kept in that user's settings.
/// </summary>
public record ScoroUser(int UserId, string Username);
