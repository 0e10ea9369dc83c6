namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// The team's day against its previous work day (null without one).
/// </summary>
public sealed record TeamReportTeamDailyComparison(TeamReportTeamDailyComparisonDay Current, TeamReportTeamDailyComparisonDay? Previous);
