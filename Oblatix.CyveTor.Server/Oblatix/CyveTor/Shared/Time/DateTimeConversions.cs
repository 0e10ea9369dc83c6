/*
 * Converts to Unix milliseconds through DateTimeOffset, which treats Unspecified and Local kinds
 * as local time and Utc as offset zero.
 */
namespace Oblatix.CyveTor.Shared.Time;

public static class DateTimeConversions
{
    public static long ToUnixTimeMilliseconds(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
}
