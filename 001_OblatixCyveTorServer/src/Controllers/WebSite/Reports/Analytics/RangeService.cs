namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

/// <summary>
/// The work-day calendar: Monday to Friday.
/// </summary>
public class RangeService
{
    /// <summary>
    /// The work days from one day to another, both included.
    /// </summary>
    public DateOnly[] GetWorkDays(DateOnly from, DateOnly to)
    {
        var workDays = new List<DateOnly>();
        for (var day = from; day <= to; day = day.AddDays(1))
            if (day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
                workDays.Add(day);
        return workDays.ToArray();
    }
}
