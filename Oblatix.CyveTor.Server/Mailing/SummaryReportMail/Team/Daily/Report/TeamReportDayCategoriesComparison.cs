namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// The top categories of the day and of the previous work day.
/// </summary>
public sealed record TeamReportDayCategoriesComparison(TeamReportIntervalCategory[]? Current, TeamReportIntervalCategory[]? Previous);
