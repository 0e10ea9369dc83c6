/*
 * Holds the full client settings tree, grouped into one nullable section object per area. Two
 * factories build starting profiles: a global one that sets only the override marker, and an
 * everyone profile with a server timeline list and a few permissive flags. FromXmlDeploymentFile
 * converts a legacy XML deployment file into this shape. It maps fields one by one and delegates
 * the server block to ClientSettingsServerDto and the tracking lists and schedule to the private
 * Migrate helpers, which pass nulls through unchanged.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.ClientSettings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// Every section is a reference that may be null, and most leaf values are nullable types, so
    /// an unset value stays distinguishable from false or zero.
    /// </summary>
    public class ClientSettingsDto
    {
        /// <summary>
        /// Override marker string. The global default sets it to "forbid", and the server section
        /// has per-field counterparts for timelines and screenshot publishing.
        /// </summary>
        public string _override { get; set; }
        public ClientSettingsPathsDto Paths { get; set; }
        public ClientSettingsAutomaticVersionCheckDto AutomaticVersionCheck { get; set; }
        public ClientSettingsGeneralDto General { get; set; }
        public ClientSettingsScreenshotsDto Screenshots { get; set; }
        public ClientSettingsPrivacyAndNotificationsDto PrivacyAndNotifications { get; set; }
        public ClientSettingsTrackingDto Tracking { get; set; }
        public ClientSettingsDatabaseDto Database { get; set; }
        public ClientSettingsServerDto Server { get; set; }
        public ClientSettingsScheduledBackupDto ScheduledBackup { get; set; }
        public ClientSettingsTaggingDto Tagging { get; set; }
        public ClientSettingsExportDto Export { get; set; }
        public ClientSettingsDisplayDto Display { get; set; }
        public ClientSettingsLicensingDto Licensing { get; set; }
        public ClientSettingsConnectionDto Connection { get; set; }
        public ClientSettingsDayViewDto DayView { get; set; }
        public ClientSettingsStopwatchDto Stopwatch { get; set; }

        /// <summary>
        /// Returns a profile with no sections at all; only the override marker is set, to "forbid".
        /// </summary>
        public static ClientSettingsDto CreateDefaultGlobal()
        {
            return new ClientSettingsDto
            {
                _override = "forbid"
            };
        }

        /// <summary>
        /// Builds the default profile for everyone. Seven timelines are published, screenshots are
        /// published unblurred, SyncInterval is 300, and both the timeline list and screenshot
        /// publishing carry "allow" override markers. Tracking permits off-the-record, and the
        /// general section allows editing settings and exiting.
        /// </summary>
        public static ClientSettingsDto CreateDefaultEveryone()
        {
            return new ClientSettingsDto
            {
                Server = new ClientSettingsServerDto
        {
            Timelines = new[]
            {
                new ClientSettingsServerTimelineDto
                {
                    // Only the tags timeline names a home. The rest use null, matching how
                    // CreateServerDtoFromLegacy stores the default home "device" as null.
                    Home = "server",
                    SchemaName = "CyveTor/Tags"
                },
                new ClientSettingsServerTimelineDto
                {
                    Home = null,
                    SchemaName = "CyveTor/AutoTags"
                },
                new ClientSettingsServerTimelineDto
                {
                    Home = null,
                    SchemaName = "CyveTor/ComputerUsage"
                },
                new ClientSettingsServerTimelineDto
                {
                    Home = null,
                    SchemaName = "CyveTor/Applications"
                },
                new ClientSettingsServerTimelineDto
                {
                    Home = null,
                    SchemaName = "CyveTor/Documents"
                },
                new ClientSettingsServerTimelineDto
                {
                    Home = null,
                    SchemaName = "CyveTor/PhoneCalls"
                },
                new ClientSettingsServerTimelineDto
                {
                    Home = null,
                    SchemaName = "CyveTor/Locations"
                }
            },
            PublishScreenshots = true,
            SyncInterval = 300,
            BlurScreenshots = false,
            _overrideTimelines = "allow",
            _overridePublishScreenshots = "allow"
        },
                Tracking = new ClientSettingsTrackingDto
                {
                    AllowOffTheRecord = true
                },
                General = new ClientSettingsGeneralDto
                {
                    AllowEditSettings = true,
                    AllowExit = true
                }
            };
        }
        /// <summary>
        /// Returns null for null input; otherwise it deserializes the XML into CyveTorSettings and
        /// copies each legacy field across.
        /// </summary>
        public static ClientSettingsDto FromXmlDeploymentFile(string xmlDeploymentFileContent)
        {
            if (xmlDeploymentFileContent == null)
            {
                return null;
            }

            var ser = new Oblatix.CyveTor.Shared.Xml.MemoryXmlSerializer<Shared.UserSettings.Dto.CyveTorSettings>();
            var deploymentFile = ser.Deserialize(xmlDeploymentFileContent);
#pragma warning disable 618
            // Warning 618 is silenced because legacy members marked obsolete are read here. Every
            // section except Server is always created, even when all its values come out null.
            // ShowTrayIcon is null when the tray icon element is missing, but true when the
            // element exists without a Show value. Server is null when the file lists no server;
            // otherwise only the first server is converted, together with the publish interval.
            return new ClientSettingsDto
            {
                AutomaticVersionCheck = new ClientSettingsAutomaticVersionCheckDto
                {
                    Enabled = deploymentFile.Upgrade?.Check,
                },
                Database = new ClientSettingsDatabaseDto
                {
                    ForcedPassword = deploymentFile.Password?.Value
                },
                General = new ClientSettingsGeneralDto
                {
                    AllowEditSettings = deploymentFile.UserSettings?.AllowEdit,
                    AllowExit = deploymentFile.UserSettings?.AllowExit
                },
                Paths = new ClientSettingsPathsDto
                {
                    DataDir = deploymentFile.DataDirectory?.Path
                },
                PrivacyAndNotifications = new ClientSettingsPrivacyAndNotificationsDto
                {
                    ComingFromAwayNotification = deploymentFile.UserSettings?.ComingFromAwayNotification,
                    ShowTrayIcon = deploymentFile.TrayIcon?.Show.GetValueOrDefault(true)
                },
                Screenshots = new ClientSettingsScreenshotsDto
                {
                    Enabled = deploymentFile.UserSettings?.EnableScreenshots
                },
                Server = (deploymentFile.Servers.FirstOrDefault() == null)
                    ? null
                    : ClientSettingsServerDto.CreateServerDtoFromLegacy(deploymentFile.Servers.FirstOrDefault(), deploymentFile.TimelinePublisher?.PublishInterval),
                Tracking = new ClientSettingsTrackingDto
                {
                    AllowOffTheRecord = deploymentFile.UserSettings?.AllowOffTheRecord,
                    AwayWhenInactiveFor = deploymentFile.UserSettings?.AwayWhenInactiveFor,
                    TrackingLists = MigrateTrackingList(deploymentFile.UserSettings?.TrackingLists),
                    Schedule = MigrateTrackingSchedule(deploymentFile.UserSettings?.TrackingSchedule),
                    TrackPrivateBrowsing = deploymentFile.UserSettings?.TrackPrivateBrowsing
                }
            };
#pragma warning restore 618
        }

        /// <summary>
        /// Moves the eight process, document, website and title whitelist and blacklist entries
        /// over one-to-one; a null input gives null.
        /// </summary>
        private static ClientSettingsTrackingTrackingListDto MigrateTrackingList(TrackingListsDto trackingList)
        {
            if (trackingList == null)
            {
                return null;
            }

            return new ClientSettingsTrackingTrackingListDto
            {
                ProcessWhitelist = trackingList.ProcessWhitelist,
                ProcessBlacklist = trackingList.ProcessBlacklist,
                DocumentWhitelist = trackingList.DocumentWhitelist,
                DocumentBlacklist = trackingList.DocumentBlacklist,
                WebsiteWhitelist = trackingList.WebsiteWhitelist,
                WebsiteBlacklist = trackingList.WebsiteBlacklist,
                TitleWhitelist = trackingList.TitleWhitelist,
                TitleBlacklist = trackingList.TitleBlacklist
            };
        }

        /// <summary>
        /// A null schedule gives null. A null ScheduledDays list gives a schedule object whose Days
        /// is null.
        /// </summary>
        private static ClientSettingsTrackingScheduleDto MigrateTrackingSchedule(LegacyTrackingScheduleDto trackingSchedule)
        {
            if (trackingSchedule == null)
            {
                return null;
            }

            return new ClientSettingsTrackingScheduleDto
            {
                Days = trackingSchedule.ScheduledDays?.Select(MigrateTrackingScheduleDay).ToArray()
            };
        }

        /// <summary>
        /// Null days map to null entries, so the migrated array keeps the legacy length and order.
        /// </summary>
        private static ClientSettingsTrackingScheduleDayDto MigrateTrackingScheduleDay(LegacyDay day)
        {
            if (day == null)
            {
                return null;
            }

            return new ClientSettingsTrackingScheduleDayDto
            {
                DayOfWeek = day.DayOfWeek,
                TrackingEnabled = day.TrackingEnabled?.Select(MigrateTrackingScheduledDayTrackingEnabled).ToArray()
            };
        }

        /// <summary>
        /// Renames From and To to StartTimeOfDay and EndTimeOfDay; a null entry stays null in the
        /// resulting array.
        /// </summary>
        private static ClientSettingsTrackingScheduleDayTrackingEnabledDto MigrateTrackingScheduledDayTrackingEnabled(LegacyTrackingEnabledDto trackingEnabled)
        {
            if (trackingEnabled == null)
            {
                return null;
            }

            return new ClientSettingsTrackingScheduleDayTrackingEnabledDto
            {
                StartTimeOfDay = trackingEnabled.From,
                EndTimeOfDay = trackingEnabled.To
            };
        }
    }
}
