using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// A week or month of the work history; MetExpectation is null for one not yet started.
/// </summary>
public sealed record PersonalReportWorkHistoryPeriod(PersonalReportWorkHistoryPeriodEnum Period, DateOnly Start, DateOnly End, TimeSpanSeconds WorkTime,
    TimeSpanSeconds ExpectedWorkTime, TimeSpanSeconds Overtime, bool? MetExpectation);
