namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// A part of one (shifted) day, from a time of day to a later one; an end at the day's start is
/// the day's end.
/// </summary>
public sealed record TimeOnlyInterval(TimeOnlySeconds Start, TimeOnlySeconds End)
{
    public TimeOnlyInterval? Intersect(TimeOnlyHoursInterval hours, DayStartShift dayStartShift) => Intersect(hours.ToTimeOnlyInterval(), dayStartShift);

    public TimeOnlyInterval? Intersect(TimeOnlyInterval other, DayStartShift dayStartShift)
    {
        var (start, end) = ToShifted(dayStartShift);
        var (otherStart, otherEnd) = other.ToShifted(dayStartShift);
        return FromShifted(Math.Max(start, otherStart), Math.Min(end, otherEnd), dayStartShift);
    }

    /// <summary>
    /// Seconds from the shifted day's start to the start and the end.
    /// </summary>
    public (int Start, int End) ToShifted(DayStartShift dayStartShift)
    {
        var shift = dayStartShift.Hours * 3600;
        var start = (Start.Seconds - shift + TimeOnlySeconds.SecondsInDay) % TimeOnlySeconds.SecondsInDay;
        var end = (End.Seconds - shift + TimeOnlySeconds.SecondsInDay) % TimeOnlySeconds.SecondsInDay;
        return (start, end == 0 ? TimeOnlySeconds.SecondsInDay : end);
    }

    /// <summary>
    /// Null for an empty interval.
    /// </summary>
    public static TimeOnlyInterval? FromShifted(int start, int end, DayStartShift dayStartShift)
    {
        var shift = dayStartShift.Hours * 3600;
        return end <= start ? null : new(new((start + shift) % TimeOnlySeconds.SecondsInDay), new((end + shift) % TimeOnlySeconds.SecondsInDay));
    }
}
