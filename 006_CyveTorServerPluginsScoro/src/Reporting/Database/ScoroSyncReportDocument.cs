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
