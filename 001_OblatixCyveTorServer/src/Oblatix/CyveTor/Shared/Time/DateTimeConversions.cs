namespace Oblatix.CyveTor.Shared.Time;

public static class DateTimeConversions
{
    /// <summary>
    /// The day's start, of no kind (taken as local time where a kind is needed).
    /// </summary>
    public static DateTime ToDateTime(this DateOnly date) => date.ToDateTime(TimeOnly.MinValue);

    public static long ToUnixTimeMilliseconds(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
}
