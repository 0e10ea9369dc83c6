namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// The hours of the day a report counts, from one whole hour to another (24 is midnight).
/// </summary>
public sealed record TimeOnlyHoursInterval(int FromHour, int ToHour)
{
    public TimeOnlyInterval ToTimeOnlyInterval() => new(new(FromHour * 3600 % TimeOnlySeconds.SecondsInDay), new(ToHour * 3600 % TimeOnlySeconds.SecondsInDay));
}
