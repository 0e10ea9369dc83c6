/*
 * The earlier or later of two dates; when both are equal, that value is returned.
 */
namespace Oblatix.CyveTor.Shared.Time;

public static class DateOnlyHelper
{
    public static DateOnly Min(DateOnly a, DateOnly b) => a < b ? a : b;

    public static DateOnly Max(DateOnly a, DateOnly b) => a > b ? a : b;
}
