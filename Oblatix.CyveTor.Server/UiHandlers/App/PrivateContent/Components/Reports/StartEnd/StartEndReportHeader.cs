namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;

/// <summary>
/// The averages over the groups with data, and the late and early totals.
/// </summary>
public sealed record StartEndReportHeader(int? AverageStartTime, int? AverageEndTime, int? AverageDuration, bool RequiredPresenceEnabled,
    int? TotalEarlyLeave, int? TotalLateForWork, bool TotalEarlyLeaveOk, bool TotalLateForWorkOk)
{
    public static StartEndReportHeader Empty { get; } = new(null, null, null, false, null, null, false, false);
}
