namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A period of a report that is due, with the scheduled time it is due for.
/// </summary>
public sealed record ReportPeriod(MailReportPeriod Period, DateTime NextScheduledUtcTime);
