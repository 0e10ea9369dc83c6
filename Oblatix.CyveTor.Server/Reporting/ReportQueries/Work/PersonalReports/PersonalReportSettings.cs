using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// The user's first active date, first day of week and expected work time (null while off).
/// </summary>
public sealed record PersonalReportSettings(DateOnly? FirstActiveDate, DayOfWeek FirstDayOfWeek, TimeSpanSeconds? ExpectedWorkTime);
