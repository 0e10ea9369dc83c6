namespace CyveTor.Server.Plugins.FreshBooks.Reporting;

/// <summary>
/// A server user as the sync reports show it.
/// </summary>
public record CyveTorUser(int UserId, string Username);
