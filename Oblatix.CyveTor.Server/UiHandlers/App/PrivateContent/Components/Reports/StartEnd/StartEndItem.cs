namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;

/// <summary>
/// One group's averages (times of day in seconds from the shifted day start, durations in
/// seconds) and its late and early days against the required presence.
/// </summary>
public class StartEndItem
{
    public string? GroupId { get; set; }
    public string GroupName { get; set; } = "";
    public bool DataExists { get; set; }
    public int? AverageStartTime { get; set; }
    public int? AverageEndTime { get; set; }
    public int? AverageActiveTime { get; set; }
    public int? AverageAwayTime { get; set; }
    public int? Duration { get; set; }
    public int? ExpectedDuration { get; set; }
    public int? ExpectedStartTime { get; set; }
    public int? ExpectedEndTime { get; set; }
    public int? DaysEarlyLeave { get; set; }
    public int? DaysLateForWork { get; set; }
}
