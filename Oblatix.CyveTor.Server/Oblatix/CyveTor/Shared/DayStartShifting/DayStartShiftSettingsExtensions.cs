using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.DayStartShifting;

public static class DayStartShiftSettingsExtensions
{
    /// <summary>
    /// "display.dayStartShift": the hour the day starts, midnight by default.
    /// </summary>
    public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot)
        => new(snapshot.Get<int?>("display.dayStartShift") ?? 0);
}
