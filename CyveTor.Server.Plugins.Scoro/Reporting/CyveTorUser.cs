namespace CyveTor.Server.Plugins.Scoro.Reporting;

/// <summary>
/// The server user of a sync report item.
/// </summary>
public record CyveTorUser(int UserId, string Username);
