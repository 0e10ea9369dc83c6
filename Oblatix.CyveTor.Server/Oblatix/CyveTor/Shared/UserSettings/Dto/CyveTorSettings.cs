/*
 * The nested classes mirror the sections of the legacy file. Every value is nullable, so an
 * element missing from the file stays null rather than becoming false or zero, and the reader can
 * tell a missing value from a set one.
 */
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto;

/// <summary>
/// The legacy XML settings (deployment) file of the desktop client, as far as the migration to
/// client settings reads it.
/// </summary>
public class CyveTorSettings
{
    public UpgradeSettings? Upgrade { get; set; }
    public PasswordSettings? Password { get; set; }
    public UserSettingsSection? UserSettings { get; set; }
    public DataDirectorySettings? DataDirectory { get; set; }
    public TrayIconSettings? TrayIcon { get; set; }
    /// <summary>
    /// Each server entry of the legacy file, or null when the file lists none.
    /// </summary>
    public CyveTorSettingsServer[]? Servers { get; set; }
    public TimelinePublisherSettings? TimelinePublisher { get; set; }

    public class UpgradeSettings
    {
        public bool? Check { get; set; }
    }

    public class PasswordSettings
    {
        /// <summary>
        /// XmlText makes Value take the element's inner text instead of a child element.
        /// </summary>
        [System.Xml.Serialization.XmlText]
        public string? Value { get; set; }
    }

    public class UserSettingsSection
    {
        public bool? AllowEdit { get; set; }
        public bool? AllowExit { get; set; }
        public bool? ComingFromAwayNotification { get; set; }
        public bool? EnableScreenshots { get; set; }
        public bool? AllowOffTheRecord { get; set; }
        public int? AwayWhenInactiveFor { get; set; }
        public TrackingListsDto? TrackingLists { get; set; }
        /// <summary>
        /// The legacy tracking schedule, read as-is for the migration to convert.
        /// </summary>
        public LegacyTrackingScheduleDto? TrackingSchedule { get; set; }
        public bool? TrackPrivateBrowsing { get; set; }
    }

    public class DataDirectorySettings
    {
        public string? Path { get; set; }
    }

    public class TrayIconSettings
    {
        public bool? Show { get; set; }
    }

    public class TimelinePublisherSettings
    {
        public int? PublishInterval { get; set; }
    }
}
