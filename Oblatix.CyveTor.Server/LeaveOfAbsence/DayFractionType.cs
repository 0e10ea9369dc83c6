namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// How much of each work day a leave takes.
/// </summary>
public enum DayFractionType
{
    FullDay,
    HalfDay
}
