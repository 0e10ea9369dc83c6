using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

/// <summary>
/// What kind of day a date is, with the work-free or additional work day's name.
/// </summary>
public sealed record DayWorkTypeInfoModel(DayWorkType Type, string? Name)
{
    public static DayWorkTypeInfoModel Create(DateOnly date, IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays,
        IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays, bool isWeekend)
        => CreateFromSingleDay(workFreeDays.GetValueOrDefault(date), additionalWorkDays.GetValueOrDefault(date), isWeekend);

    /// <summary>
    /// An additional work day wins over a work-free day, which wins over a weekend.
    /// </summary>
    public static DayWorkTypeInfoModel CreateFromSingleDay(WorkDayWithName? workFreeDay, WorkDayWithName? additionalWorkDay, bool isWeekend)
        => additionalWorkDay != null ? new(DayWorkType.AdditionalWorkDay, additionalWorkDay.Name)
            : workFreeDay != null ? new(DayWorkType.WorkFreeDay, workFreeDay.Name)
            : new(isWeekend ? DayWorkType.Weekend : DayWorkType.WorkDay, null);
}
