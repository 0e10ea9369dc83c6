using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;

/// <summary>
/// A user on leave today, or missing.
/// </summary>
public sealed record TeamReportUserWorkStatus(string Name, LeaveType? LeaveType, bool Missing);
