namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// One of the day's most productive users.
/// </summary>
public sealed record TeamReportUserEfficiency(string Name);
