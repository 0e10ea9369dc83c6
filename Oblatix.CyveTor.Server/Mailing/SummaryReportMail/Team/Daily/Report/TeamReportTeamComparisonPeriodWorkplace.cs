namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// The shares (percent) of time in the office and remote.
/// </summary>
public sealed record TeamReportTeamComparisonPeriodWorkplace(int OfficePercentage, int RemotePercentage);
