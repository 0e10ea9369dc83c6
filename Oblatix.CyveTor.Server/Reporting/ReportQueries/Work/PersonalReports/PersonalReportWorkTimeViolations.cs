/*
 * Work time against expected work time, with their difference, all in seconds.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportWorkTimeViolations(TimeSpanSeconds WorkTime, TimeSpanSeconds ExpectedWorkTime, TimeSpanSeconds Difference);
