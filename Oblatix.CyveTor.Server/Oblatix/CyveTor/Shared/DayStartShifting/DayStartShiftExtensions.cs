using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.DayStartShifting;

/// <summary>
/// Days that start at the shift's hour instead of midnight.
/// </summary>
public static class DayStartShiftExtensions
{
    public static DateTimeSeconds StartDateTime(this DateOnly date, DayStartShift dayStartShift)
        => new(date.ToDateTime(TimeOnly.MinValue).AddHours(dayStartShift.Hours));

    /// <summary>
    /// The start of the next day, where this day ends.
    /// </summary>
    public static DateTimeSeconds EndDateTime(this DateOnly date, DayStartShift dayStartShift)
        => date.AddDays(1).StartDateTime(dayStartShift);

    public static DateOnly ShiftedStartDate(this DateTimeSeconds dateTime, DayStartShift dayStartShift)
        => DateOnly.FromDateTime(dateTime.DateTime.AddHours(-dayStartShift.Hours));

    /// <summary>
    /// The day an interval ending at this time ends on: an end at a day's start belongs to the day before.
    /// </summary>
    public static DateOnly ShiftedEndDate(this DateTimeSeconds dateTime, DayStartShift dayStartShift)
        => DateOnly.FromDateTime(dateTime.DateTime.AddHours(-dayStartShift.Hours).AddTicks(-1));
}
