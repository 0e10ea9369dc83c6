namespace CyveTor.Server.Plugins.Scoro.Reporting.Database;

/// <summary>
/// User information relevant to the sync report.
/// </summary>
/// <param name="UserId">Cyvetor UserId</param>
/// <param name="Username">Cyvetor Username</param>
public record CyveTorUserDocument(int UserId, string Username)
{
    /// <summary>
    /// Turns a CyveTorUser into its stored form and back, keeping id and name only.
    /// </summary>
    public static CyveTorUserDocument ToDocument(CyveTorUser user) => new CyveTorUserDocument(user.UserId, user.Username);

    public CyveTorUser FromDocument() => new CyveTorUser(UserId, Username);
};

/// <summary>
/// Represents the section in SyncReportItemDocument that contains information about the Scoro user.
/// </summary>
public record ScoroUserReportDocument(
    string Username,
    int UserId)
{
    /// <summary>
    /// Same mapping for the Scoro user; the constructor takes the name before the id.
    /// </summary>
    public static ScoroUserReportDocument ToDocument(ScoroReportUser user) => new ScoroUserReportDocument(user.Username, user.UserId);

    public ScoroReportUser FromDocument() => new ScoroReportUser(Username, UserId);
}

/// <summary>
/// A sync report as stored, one document each by its id.
/// </summary>
public record ScoroSyncReportDocument(int Id, DateTime SentUtcTime, DateTime SyncStartUtcTime, DateTime SyncEndUtcTime,
    ScoroSyncReportItemDocument[] SyncReportItems)
{
    public static ScoroSyncReportDocument ToDocument(ScoroSyncReport report)
        => new(report.Id, report.SentUtcTime, report.SyncStartUtcTime, report.SyncEndUtcTime, report.SyncReportItems.Select(ScoroSyncReportItemDocument.ToDocument).ToArray());

    public ScoroSyncReport FromDocument()
        => new(Id, SentUtcTime, SyncStartUtcTime, SyncEndUtcTime, SyncReportItems.Select(a => a.FromDocument()).ToArray());
}
