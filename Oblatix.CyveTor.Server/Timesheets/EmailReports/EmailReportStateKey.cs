namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// Whose sending state: a report's, or a report's for one personal recipient.
/// </summary>
public sealed record EmailReportStateKey(int Id, int? PersonalReportRecipientId);
