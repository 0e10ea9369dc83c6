/*
 * Holds one user's or device's day in a group report, either copied from a single day summary or
 * merged from several devices' summaries. Merging joins the active intervals on the shifted day
 * line and derives active, work and away time from the union.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;

/// <summary>
/// One user's (or device's) day in a group report.
/// </summary>
public sealed record GroupDayWorkSummary(
    DateOnly Date,
    TimeSpanSeconds ActiveTime,
    TimeSpanSeconds WorkTime,
    TimeSpanSeconds AwayTime,
    TimeOnlyInterval? DayInterval,
    bool IsWeekend,
    TimeSpanSeconds ExpectedWorkTime,
    LeaveType? LeaveType)
{
    /// <summary>
    /// Negative when the day falls short: 6h worked against 8h expected gives -2h.
    /// </summary>
    public TimeSpanSeconds Overtime => WorkTime - ExpectedWorkTime;

    public static GroupDayWorkSummary Create(DayWorkSummary summary) => new(summary.Date, summary.ActiveTime, summary.WorkTime, summary.AwayTime,
        summary.DayInterval, summary.IsWeekend, summary.ExpectedWorkTime, summary.LeaveType);

    /// <summary>
    /// A user's devices' summaries of one day as one: their active times (and the tagged times
    /// outside them) joined; the largest expected time and the first leave.
    /// </summary>
    public static GroupDayWorkSummary CreateMerged(IEnumerable<DayWorkSummary> summaries, TimeOnlyInterval[] inactiveTaggedTimes, DayStartShift dayStartShift, ActiveTimeSource activeTimeSource)
    {
        // Needs at least one summary. The date and weekend flag come from the first, and Max
        // throws on an empty sequence.
        var days = summaries.ToArray();
        var merged = new List<(int Start, int End)>();
        // Intervals are shifted by the day start so a day that crosses midnight sorts as one line,
        // then sorted by start.
        foreach (var (start, end) in days.SelectMany(a => a.ActiveTimes).Concat(inactiveTaggedTimes).Select(a => a.ToShifted(dayStartShift)).OrderBy(a => a.Start))
        {
            // Overlapping or touching intervals are joined. On the shifted line, (60,120),
            // (100,200), (200,250) and (300,400) become (60,250) and (300,400), so time covered by
            // two devices counts once.
            if (merged.Count > 0 && start <= merged[^1].End)
                merged[^1] = (merged[^1].Start, Math.Max(end, merged[^1].End));
            else
                merged.Add((start, end));
        }
        // Converts the merged intervals back from the shifted line before the shared
        // DayWorkSummary helpers compute the times.
        var activeTimes = merged.Select(a => TimeOnlyInterval.FromShifted(a.Start, a.End, dayStartShift)!).ToArray();
        var activeTime = DayWorkSummary.GetActiveTime(activeTimes);
        var dayInterval = DayWorkSummary.GetDayInterval(activeTimes, dayStartShift);
        // The expected time is the largest of the devices'. The leave type is the first non-null
        // one in the summaries' order.
        return new GroupDayWorkSummary(days[0].Date, activeTime, DayWorkSummary.GetWorkTime(activeTimeSource, dayInterval, activeTime),
            DayWorkSummary.GetAwayTime(dayInterval, activeTime), dayInterval, days[0].IsWeekend, new TimeSpanSeconds(days.Max(a => a.ExpectedWorkTime.Seconds)),
            days.Select(a => a.LeaveType).FirstOrDefault(a => a != null));
    }
}
