using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A day of the team: productive and active shares (percent), overtime and work time summed.
/// </summary>
public sealed record TeamReportTeamDailyComparisonDay(int ProductivityPercentage, TimeSpanSeconds Overtime, TimeSpanSeconds WorkTime, bool IsWorkDay,
    TeamReportTeamComparisonPeriodWorkplace? Workplace, int ActivePercentage);
