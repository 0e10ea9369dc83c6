namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Overtime;

public static class CalculateOvertimeHelper
{
    /// <summary>
    /// Overtime counts finished days only: the range ends yesterday at the latest, unless today
    /// is its first day (or it lies ahead), when it is that first day alone.
    /// </summary>
    public static (DateOnly ToDate, bool IsTodayFirstInRange) CalculateToDateRangeForOvertime(DateOnly from, DateOnly to, DateOnly today)
        => today <= from ? (from, true) : (to < today ? to : today.AddDays(-1), false);
}
