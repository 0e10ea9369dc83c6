/*
 * The date part of DateTime and DateTimeOffset. The offset overload keeps the clock date at its
 * own offset, not the UTC date.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class DateTimeExtensions
{
    public static DateOnly ToDateOnly(this DateTime dateTime) => DateOnly.FromDateTime(dateTime);

    public static DateOnly ToDateOnly(this DateTimeOffset dateTime) => DateOnly.FromDateTime(dateTime.DateTime);
}
