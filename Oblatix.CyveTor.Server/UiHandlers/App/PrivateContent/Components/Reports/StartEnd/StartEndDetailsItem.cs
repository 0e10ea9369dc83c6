using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;

/// <summary>
/// One day of a group: start, end (seconds from the shifted day start), durations in seconds.
/// </summary>
public class StartEndDetailsItem
{
    public DateTime Date { get; set; }
    public required DayWorkTypeInfoModel DayType { get; set; }
    public int? Duration { get; set; }
    public int? DurationDiff { get; set; }
    public LeaveType? LeaveType { get; set; }
    public int? ExpectedDuration { get; set; }
    public int? StartTime { get; set; }
    public int? EndTime { get; set; }
    public int? AverageActiveTime { get; set; }
    public int? ExpectedStartTime { get; set; }
    public int? ExpectedEndTime { get; set; }
}
