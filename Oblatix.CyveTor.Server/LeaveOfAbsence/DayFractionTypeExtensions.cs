/*
 * The day weight of a leave: half days count 0.5, everything else counts 1.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public static class DayFractionTypeExtensions
{
    public static decimal ToDayFractionValue(this DayFractionType dayFractionType)
        => dayFractionType == DayFractionType.HalfDay ? 0.5m : 1m;
}
