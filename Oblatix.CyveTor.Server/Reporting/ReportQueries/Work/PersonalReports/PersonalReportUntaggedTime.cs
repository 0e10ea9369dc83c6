/*
 * Per-day untagged time rows of a personal report, spanning From to To.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportUntaggedTime(PersonalReportUntaggedTimeDay[] Days, DateOnly From, DateOnly To);
