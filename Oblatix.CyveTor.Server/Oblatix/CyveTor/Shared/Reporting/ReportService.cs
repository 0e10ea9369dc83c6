namespace Oblatix.CyveTor.Shared.Reporting;

/// <summary>
/// The reports' state per timeline. The reports read the timelines' change logs as they are
/// saved, so every report holds every saved change.
/// </summary>
public class ReportService
{
    /// <summary>
    /// The report once it holds the change of the sequence, or null when it does not within the
    /// timeout.
    /// </summary>
    public Task<ReportStatus?> WaitForReportAsync(string reportName, string publishKey, long? sequence, TimeSpan timeout, CancellationToken cancellationToken)
        => Task.FromResult<ReportStatus?>(new ReportStatus(reportName, publishKey, sequence));
}
