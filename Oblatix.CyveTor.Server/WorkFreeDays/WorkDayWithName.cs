/*
 * Pairs a calendar date with an optional name, built either from a DateTime through ToDateOnly or
 * from special work day settings.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public record WorkDayWithName(DateOnly Date, string? Name)
{
    public static WorkDayWithName Create(DateTime date, string? name)
    {
        return new WorkDayWithName(date.ToDateOnly(), name);
    }

    public static WorkDayWithName Create(SpecialWorkDaySettings workFreeDay)
    {
        return new WorkDayWithName(workFreeDay.Date, workFreeDay.Name);
    }
}
