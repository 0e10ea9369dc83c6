namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A category's share (percent) of a day.
/// </summary>
public sealed record TeamReportIntervalCategory(string Name, string Color, int Percentage);
