using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

/// <summary>
/// One group's work time, expected work time and overtime over a range.
/// </summary>
public sealed record OvertimeItem(string? GroupId, string GroupName, TimeSpanSeconds WorkTime, TimeSpanSeconds ExpectedWorkTime, TimeSpanSeconds Overtime);
