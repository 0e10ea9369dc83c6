namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

/// <summary>
/// A report group: a user ("userId"), a device ("userId;environmentId"), a team ("teamId") or
/// everyone (null).
/// </summary>
public sealed record DayWorkSummaryGroup(string? GroupId, string Name);
