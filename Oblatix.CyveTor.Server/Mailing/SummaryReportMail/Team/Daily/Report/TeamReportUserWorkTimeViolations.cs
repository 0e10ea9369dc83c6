using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A user who worked less than expected today.
/// </summary>
public sealed record TeamReportUserWorkTimeViolations(string Name, TimeSpanSeconds WorkTime, TimeSpanSeconds ExpectedWorkTime, TimeSpanSeconds Difference);
