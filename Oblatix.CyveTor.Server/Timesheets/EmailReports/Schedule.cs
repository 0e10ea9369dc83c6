using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A recurring time: at the time of day (in a time zone) every day, on the days of the week, on a
/// day of every month, or once a year on a day of a month.
/// </summary>
public sealed record Schedule(ScheduleFrequency Frequency, int? Month, int? DayOfMonth, HashSet<DayOfWeek>? DaysOfWeek, TimeOnlyMinutes TimeOfDay)
{
    /// <summary>
    /// The first occurrence after the last scheduled one; when more have passed by now, the latest
    /// of those, so missed occurrences are caught up once.
    /// </summary>
    public DateTimeSeconds GetNextScheduledUtcTime(DateTimeSeconds lastScheduledUtcTime, DateTimeSeconds utcNow, TimeZoneInfo timeZone)
    {
        var next = GetNext(lastScheduledUtcTime, timeZone);
        for (var later = GetNext(next, timeZone); later < utcNow; later = GetNext(later, timeZone))
            next = later;
        return next;
    }

    private DateTimeSeconds GetNext(DateTimeSeconds afterUtc, TimeZoneInfo timeZone)
    {
        for (var date = DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(afterUtc, timeZone)); ; date = date.AddDays(1))
        {
            if (!IsScheduledOn(date))
                continue;
            var local = date.ToDateTime(TimeOnly.FromTimeSpan(TimeOfDay.ToTimeSpan()));
            // A time the clock skips forward over comes an hour later.
            if (timeZone.IsInvalidTime(local))
                local = local.AddHours(1);
            DateTimeSeconds utc = TimeZoneInfo.ConvertTimeToUtc(local, timeZone);
            if (utc > afterUtc)
                return utc;
        }
    }

    private bool IsScheduledOn(DateOnly date) => Frequency switch
    {
        ScheduleFrequency.Daily => true,
        ScheduleFrequency.Weekly => DaysOfWeek!.Contains(date.DayOfWeek),
        ScheduleFrequency.Monthly => date.Day == DayOfMonth,
        _ => date.Month == Month && date.Day == DayOfMonth,
    };
}
