namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A user's next leave, its dates as text.
/// </summary>
public sealed record TeamReportUserLeave(string Name, string Dates);
