/*
 * Flattens the global settings, the current user and values computed by the caller into one object
 * that the web UI reads as its general settings. The constructor takes a single settings snapshot
 * and reads every stored value from it, so all values reflect one settings state. Derived values,
 * such as the required presence bounds in seconds and the tri-state dark theme flag, are computed
 * once here.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.GlobalSettingsExtensions;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.Clock;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;
using Oblatix.CyveTor.Shared.Users;
using IGlobalAppSettingsSnapshot = Oblatix.CyveTor.Shared.AppSettings.IGlobalAppSettingsSnapshot;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public class GeneralSettings
{
    /// <summary>
    /// The three booleans and the features array come from the caller and are copied as given;
    /// everything else is read from the snapshot, the user or the multitenancy settings.
    /// </summary>
    public GeneralSettings(
        GlobalAppSettings globalAppSettings,
        bool isOwnTrackerConnected,
        bool isOwnTagsTimeline,
        bool isAnyDataToShow,
        ServerUser user,
        string[] features,
        IMultitenancySettings multitenancySettings)
    {
        // One snapshot serves the whole constructor, so a concurrent settings change cannot mix
        // old and new values in the model.
        var snapshot = globalAppSettings.GetSnapshot();
        var requiredPresenceSettings = snapshot.GetWorkTimeRequiredPresence();
        var expectedWorkHoursSettings = snapshot.GetWorkTimeExpectedWorkHours();

        // The day start shift is stored and also drives the seconds conversion of the required
        // presence bounds below.
        var shiftDayStart = snapshot.GetDayStartShift();
        ShiftDayStart = shiftDayStart;
        
        FirstDayOfWeek = snapshot.GetGeneralFirstDayOfWeek();
        // True only for HourFormat24; any other display hour format yields false.
        HourFormat24 = snapshot.GetDisplayHourFormat() == DisplayHourFormat.HourFormat24;
        DecimalSeparator = snapshot.GetDisplayDecimalSeparator();
        DateFormat = snapshot.GetDisplayDateFormat();
        // True only for DecimalHours; any other time span format yields false.
        UseDecimalHourFormat = snapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.DecimalHours;
        
        ExpectedUserWorkHoursEnabled = expectedWorkHoursSettings.Enabled;
        ExpectedUserWorkHours = expectedWorkHoursSettings.Hours;
        
        RequiredPresenceEnabled = requiredPresenceSettings.Enabled;
        RequiredPresenceFrom = requiredPresenceSettings.StartTimeOfDay.ToTimeSpan();
        RequiredPresenceTo = requiredPresenceSettings.EndTimeOfDay.ToTimeSpan();
        // The start and end bounds go through different helpers, both given the day start shift,
        // so they may be converted differently; keep each bound with its own helper.
        RequiredPresenceFromInSeconds = RequiredPresenceFrom.StartTimeSpanToSecondsWithDayStartShift(shiftDayStart);
        RequiredPresenceToInSeconds = RequiredPresenceTo.EndTimeSpanToSecondsWithDayStartShift(shiftDayStart);
        
        IsOwnTrackerConnected = isOwnTrackerConnected;
        IsOwnTagsTimeline = isOwnTagsTimeline;
        IsAnyDataToShow = isAnyDataToShow;
        NoDataModalClosed = snapshot.GetNoDataModalClosed();

        MultitenancyEnabled = multitenancySettings.Enabled;

        // Only the Enabled flag of the screenshots settings reaches the UI.
        Screenshots = new GeneralScreenshotsSettings(snapshot.GetScreenshotsSettings().Enabled);
        
        AuthenticationType = snapshot.AuthenticationType();
        UserDisplayName = user.DisplayName;
        Username = user.Username;
        UserId = user.UserId;
        
        // True only when the deserialized client settings, their Licensing and its License are all
        // non-null; a null at any step gives false.
        IsLicense = snapshot.GetClientSettings()
            .DeserializeGlobal()?.Licensing?.License != null;

        Language = snapshot.GetDisplayLanguage();
        CsvDelimiter = snapshot.GetExportCsvDelimiter();
        ExportDateFormat = snapshot.GetExportDateTimeFormat().ToString();
        // Tri-state: a Default theme gives null, Dark gives true and any other theme, such as
        // Light, gives false.
        DarkTheme = snapshot.GetDisplayTheme() != Oblatix.CyveTor.Shared.UserSettings.Dto.Common.Themes.Default
            ? snapshot.GetDisplayTheme() == Oblatix.CyveTor.Shared.UserSettings.Dto.Common.Themes.Dark
            : null;
        // When no day view settings are stored, the UI gets untagged timeline selection with a
        // one-minute snap.
        DayViewSettings = snapshot.GetDayViewSettings() ?? new DayViewSettings
        {
            TimelineSelectionType = TimelineSelectionType.Untagged,
            TimeSnapInMinutes = 1
        };
        IsLeaveApprovalRequired = snapshot.GetLeaveApprovalRequired();
        TimeZone = snapshot.GetGeneralTimeZoneId();
        AnnualLeaveAllowanceEnabled = snapshot.GetAnnualLeaveAllowanceEnabled();

        Features = features;
        
        IsLeftMenuCollapsed = snapshot.GetIsLeftMenuCollapsed();
    }

    public string? Language { get; set; }

    public string? CsvDelimiter { get; set; }

    public string? ExportDateFormat { get; set; }

    public DayOfWeek FirstDayOfWeek { get; }
    
    public bool HourFormat24 { get; }
    
    public string DecimalSeparator { get; }
    
    public string DateFormat { get; }
    
    public bool UseDecimalHourFormat { get; }

    public bool ExpectedUserWorkHoursEnabled { get; }

    public double ExpectedUserWorkHours { get; }

    public bool RequiredPresenceEnabled { get; }

    public TimeSpan RequiredPresenceFrom { get; }

    public TimeSpan RequiredPresenceTo { get; }
    
    public int RequiredPresenceFromInSeconds { get; }
    
    public int RequiredPresenceToInSeconds { get; }
    
    public GeneralScreenshotsSettings Screenshots { get; }
    
    public bool IsOwnTrackerConnected { get; }

    public bool IsOwnTagsTimeline { get; }

    public bool IsAnyDataToShow { get; }

    public bool MultitenancyEnabled { get; }
    
    public string AuthenticationType { get; }
    
    public string? ChangeEmailUrl { get; }
    
    public string? ChangePasswordUrl { get; }

    public string UserDisplayName { get; }

    public string Username { get; }

    /// <summary>
    /// Null means the stored theme is Default; see the constructor for how true and false are
    /// derived.
    /// </summary>
    public bool? DarkTheme { get; set; }

    public int UserId { get; }

    public bool NoDataModalClosed { get; set; }
    
    public bool IsLicense { get;  }

    public DayViewSettings DayViewSettings { get; set; }

    public bool IsLeaveApprovalRequired { get; set; }
    
    public string? TimeZone { get; set; }

    /// <summary>
    /// The same shift used to compute RequiredPresenceFromInSeconds and
    /// RequiredPresenceToInSeconds.
    /// </summary>
    public Oblatix.CyveTor.Shared.Time.DayStartShift ShiftDayStart { get; }
    
    public bool AnnualLeaveAllowanceEnabled { get; set; }
    
    public string[] Features { get; set; }

    public bool IsLeftMenuCollapsed { get; set; }
}
