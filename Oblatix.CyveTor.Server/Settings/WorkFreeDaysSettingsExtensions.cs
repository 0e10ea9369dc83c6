using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings;

public static class WorkFreeDaysSettingsExtensions
{
    /// <summary>
    /// "workFreeDays.days" by date (a date stored twice counts once); none by default.
    /// </summary>
    public static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetWorkFreeDays(this IGlobalAppSettingsSnapshot snapshot)
        => (snapshot.Get<SpecialWorkDaySettings[]>("workFreeDays.days") ?? []).DistinctBy(a => a.Date).ToDictionary(a => a.Date, WorkDayWithName.Create);

    public static void SetWorkFreeDays(this IGlobalAppSettingsUpdater updater, SpecialWorkDaySettings[] days)
        => updater.Update("workFreeDays.days", days);

    /// <summary>
    /// "workFreeDays.additionalWorkDays" by date, work days that would be free; none by default.
    /// </summary>
    public static IReadOnlyDictionary<DateOnly, WorkDayWithName> GetAdditionalWorkDays(this IGlobalAppSettingsSnapshot snapshot)
        => (snapshot.Get<SpecialWorkDaySettings[]>("workFreeDays.additionalWorkDays") ?? []).DistinctBy(a => a.Date).ToDictionary(a => a.Date, WorkDayWithName.Create);

    /// <summary>
    /// "workFreeDays.countryCode", the country whose public holidays are loaded; none by default.
    /// </summary>
    public static string? GetWorkFreeDaysCountryCode(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("workFreeDays.countryCode");

    public static void SetWorkFreeDaysCountryCode(this IGlobalAppSettingsUpdater updater, string? countryCode)
        => updater.Update("workFreeDays.countryCode", countryCode);

    /// <summary>
    /// "workFreeDays.manualEntryYears", the years whose days are entered by hand and not loaded.
    /// </summary>
    public static int[]? GetWorkFreeDaysManualEntryYears(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<int[]>("workFreeDays.manualEntryYears");

    public static void SetWorkFreeDaysManualEntryYears(this IGlobalAppSettingsUpdater updater, int[]? years)
        => updater.Update("workFreeDays.manualEntryYears", years);

    /// <summary>
    /// "workFreeDays.serviceUrl", the holiday service's base address in place of the code's own.
    /// </summary>
    public static string? GetWorkFreeDaysServiceUrl(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("workFreeDays.serviceUrl");
}
