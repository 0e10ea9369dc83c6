namespace CyveTor.Server.Plugins.Scoro.Reporting;

/// <summary>
/// The Scoro user of a sync report item.
/// </summary>
public record ScoroReportUser(string Username, int UserId);
