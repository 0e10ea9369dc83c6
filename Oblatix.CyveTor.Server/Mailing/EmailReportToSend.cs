using Oblatix.CyveTor.Server.Timesheets.EmailReports;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// A report with one of its state keys.
/// </summary>
public sealed record EmailReportToSend(EmailReportSettings Settings, EmailReportStateKey StateKey);
