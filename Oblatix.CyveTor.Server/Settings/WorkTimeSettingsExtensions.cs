using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Settings;

public static class WorkTimeSettingsExtensions
{
    /// <summary>
    /// "workTime.requiredPresence"; off, 9:00 to 17:00 by default.
    /// </summary>
    public static WorkTimeRequiredPresence GetWorkTimeRequiredPresence(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<WorkTimeRequiredPresence>("workTime.requiredPresence") ?? new(false, new TimeOnly(9, 0), new TimeOnly(17, 0));

    /// <summary>
    /// "workTime.expectedWorkHours"; off, 8 hours by default.
    /// </summary>
    public static WorkTimeExpectedWorkHours GetWorkTimeExpectedWorkHours(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<WorkTimeExpectedWorkHours>("workTime.expectedWorkHours") ?? new(false, 8);

    /// <summary>
    /// "workTime.activeTime"; the tracked applications and documents by default.
    /// </summary>
    public static ServerActiveTimeSettings GetWorkTimeActiveTime(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ServerActiveTimeSettings>("workTime.activeTime") ?? new(ActiveTimeSource.CyveTorAppUsage);

    /// <summary>
    /// Seconds from the shifted day start; a time before the shift belongs to the end of the day.
    /// </summary>
    public static int StartTimeSpanToSecondsWithDayStartShift(this TimeSpan timeOfDay, DayStartShift dayStartShift)
    {
        var seconds = (int)timeOfDay.TotalSeconds - dayStartShift.Hours * 3600;
        return seconds < 0 ? seconds + TimeOnlySeconds.SecondsInDay : seconds;
    }

    /// <summary>
    /// Seconds from the shifted day start; a time at the shift itself is the end of the day.
    /// </summary>
    public static int EndTimeSpanToSecondsWithDayStartShift(this TimeSpan timeOfDay, DayStartShift dayStartShift)
    {
        var seconds = (int)timeOfDay.TotalSeconds - dayStartShift.Hours * 3600;
        return seconds <= 0 ? seconds + TimeOnlySeconds.SecondsInDay : seconds;
    }
}
