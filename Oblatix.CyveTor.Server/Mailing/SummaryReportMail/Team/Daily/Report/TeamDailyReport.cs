namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// Who is away and who broke the work-time rules today, and the leaves coming.
/// </summary>
public sealed record TeamDailyReport(TeamReportUserLeave[] UpcomingLeaves, TeamReportUserWorkStatus[] WorkStatuses,
    TeamReportUserWorkTimeViolations[] WorkTimeViolations, TeamReportUserStartEndViolation[] StartEndViolations);
