/*
 * Computes the detail header from a single group's day summaries. Only days with an interval and
 * active time enter the averages. Start and end are averaged with the day start shift, and the
 * duration is a plain mean of seconds. Expected values appear only when exactly one user is
 * chosen, taken from that user's custom settings or the global ones.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.StartEnd;

/// <summary>
/// The group's average start, end and duration over its days with activity, and, for one user,
/// what is expected of them.
/// </summary>
public sealed record StartEndDetailsHeader(int? AverageStartTime, int? AverageEndTime, int? AverageDuration, int? ExpectedDuration,
    int? ExpectedStartTime, int? ExpectedEndTime)
{
    public static StartEndDetailsHeader CreateFromResult(DayStartShift dayStartShift, RequiredPresence? requiredPresence, int? expectedUserWorkInSeconds,
        int[] userIds, Dictionary<int, int> expectedDurationByUser, Dictionary<int, RequiredPresence> expectedPresenceByUser,
        Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries)
    {
        // Single throws unless exactly one group is passed.
        var days = groupedDayWorkSummaries.Single().Value.Values.SelectMany(a => a).Where(a => a.DayInterval != null && a.ActiveTime > TimeSpanSeconds.Zero).ToArray();
        // With no user or several users, both expected presence times are null.
        var presence = userIds.Length == 1 ? CustomWorkTimeSettingsHelper.GetRequiredPresenceForUser(userIds[0], requiredPresence, expectedPresenceByUser) : new RequiredPresence(null, null);
        return new StartEndDetailsHeader(
            days.Length == 0 ? null : ((TimeSpan)days.AverageStartTime(a => a.DayInterval!.Start, dayStartShift).ToTimeSpanSeconds()).StartTimeSpanToSecondsWithDayStartShift(dayStartShift),
            days.Length == 0 ? null : ((TimeSpan)days.AverageEndTime(a => a.DayInterval!.End, dayStartShift).ToTimeSpanSeconds()).EndTimeSpanToSecondsWithDayStartShift(dayStartShift),
            days.Length == 0 ? null : (int)days.Average(a => (long)(a.DayInterval!.End - a.DayInterval.Start)),
            userIds.Length == 1 ? CustomWorkTimeSettingsHelper.GetExpectedDurationForUser(userIds[0], expectedDurationByUser) ?? expectedUserWorkInSeconds : null,
            presence.FromTotalSeconds,
            presence.ToTotalSeconds);
    }
}
