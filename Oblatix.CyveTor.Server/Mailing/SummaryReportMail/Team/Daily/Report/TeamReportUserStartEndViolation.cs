using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A user who came late or left early today, with the times.
/// </summary>
public sealed record TeamReportUserStartEndViolation(string Name, TimeOnlyMinutes? LateArrival, TimeOnlyMinutes? EarlyLeave);
