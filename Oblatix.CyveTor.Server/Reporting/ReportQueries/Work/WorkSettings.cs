/*
 * Builds per-user work settings from one settings snapshot. Everything read from the snapshot is
 * built once into a common record. Each user then gets a copy that differs only in its leave days.
 * Because the copies come from a with expression, the work-free and additional work day
 * dictionaries are the same instances for every user.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// What a user's days are measured against.
/// </summary>
public sealed record WorkSettings(
    DayStartShift DayStartShift,
    IReadOnlyDictionary<DateOnly, WorkDayWithName> WorkFreeDays,
    IReadOnlyDictionary<DateOnly, WorkDayWithName> AdditionalWorkDays,
    IReadOnlyDictionary<DateOnly, LeaveDay> Leaves,
    TimeSpanSeconds ExpectedWorkDayWorkTime,
    TimeOnlyInterval? WorkDayRequiredPresence,
    ActiveTimeSource ActiveTimeSource)
{
    /// <summary>
    /// Expected work time is zero and required presence null while they are off in the settings.
    /// </summary>
    public static IReadOnlyDictionary<int, WorkSettings> CreateByUserId(WorkSettingsByUserIdParameters parameters)
    {
        var snapshot = parameters.Snapshot;
        var expectedWorkHours = snapshot.GetWorkTimeExpectedWorkHours();
        var requiredPresence = snapshot.GetWorkTimeRequiredPresence();
        // Leave types by id, for the lookup below; ToDictionary throws if two leave types share an
        // id.
        var leaveTypes = parameters.LeaveTypes.ToDictionary(a => a.Id);
        // Leaves here is an empty placeholder that every user's copy replaces. Expected hours
        // become whole seconds, so 7.5 hours gives 27000 and any fraction of a second is cut off.
        // Presence times become seconds of the day, so 09:00 gives 32400.
        var common = new WorkSettings(
            snapshot.GetDayStartShift(),
            snapshot.GetWorkFreeDays(),
            snapshot.GetAdditionalWorkDays(),
            new Dictionary<DateOnly, LeaveDay>(),
            new TimeSpanSeconds(expectedWorkHours.Enabled ? (long)(expectedWorkHours.Hours * 3600) : 0),
            requiredPresence.Enabled
                ? new TimeOnlyInterval(new((int)requiredPresence.StartTimeOfDay.ToTimeSpan().TotalSeconds), new((int)requiredPresence.EndTimeOfDay.ToTimeSpan().TotalSeconds))
                : null,
            snapshot.GetWorkTimeActiveTime().Source);
        // Distinct keeps ToDictionary from throwing on a repeated user id. Each leave adds one
        // entry per date that From.Through(To) yields. An unknown leave type id gets a bare
        // LeaveType carrying that id. Where leaves share a date, the first one listed keeps it.
        return parameters.UserIds.Distinct().ToDictionary(a => a, a => common with
        {
            Leaves = parameters.Leaves.Where(l => l.UserId == a)
                .SelectMany(l => l.From.Through(l.To), (l, date) => (Date: date, Day: new LeaveDay(leaveTypes.GetValueOrDefault(l.LeaveTypeId) ?? new LeaveType(l.LeaveTypeId), l.DayFractionType)))
                .DistinctBy(l => l.Date)
                .ToDictionary(l => l.Date, l => l.Day)
        });
    }
}
