using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// A stored work-free (or additional work) day and its name.
/// </summary>
public sealed record SpecialWorkDaySettings(DateOnly Date, string? Name)
{
    public static SpecialWorkDaySettings Create(WorkDayWithName day) => new(day.Date, day.Name);
}
