using Oblatix.CyveTor.Server.Timesheets.EmailReports;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// A report's mail for one of its periods.
/// </summary>
public sealed record MailMessagesWithMailReport(Mail Mail, EmailReportToSend EmailReportToSend, ReportPeriod ReportPeriod);
