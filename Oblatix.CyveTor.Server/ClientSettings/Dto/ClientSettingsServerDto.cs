/*
 * Describes one server connection inside the client settings, including published timelines and
 * screenshot flags. It converts a legacy deployment-file server entry into this shape.
 */
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsServerDto
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string AuthenticationType { get; set; }
#pragma warning disable 618
        public string Username { get; set; }
        public string Password { get; set; }
#pragma warning restore 618
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int? SyncInterval { get; set; }
        public int? TagRefreshInterval { get; set; }
        public KeyValuePair<string, string>[] DefaultRequestHeaders { get; set; }

        public ClientSettingsServerTimelineDto[] Timelines { get; set; }
        public bool? PublishScreenshots { get; set; }
        public bool? BlurScreenshots { get; set; }

        /// <summary>
        /// Override markers for the timeline list and for screenshot publishing; the everyone
        /// default sets both to "allow".
        /// </summary>
        public string _overrideTimelines { get; set; }
        public string _overridePublishScreenshots { get; set; }
        public bool? AllowSyncPause { get; set; }

        /// <summary>
        /// Id is taken from the URL, authentication is always set to "Windows", and tokens, tag
        /// refresh interval and headers stay null. A publish interval of null or 60 becomes a null
        /// SyncInterval, so 60 gives null while 120 gives 120. Each published timeline keeps its
        /// type as SchemaName, and a home equal to DefaultHome ("device") is stored as null. A null
        /// PublishedTimelines list gives null Timelines.
        /// </summary>
        public static ClientSettingsServerDto CreateServerDtoFromLegacy(CyveTorSettingsServer server, int? publishInterval)
        {
            var id = server.Url;

            return new ClientSettingsServerDto
            {
                Id = id,
                Url = server.Url,
                AuthenticationType = "Windows",
                Username = server.Username,
                Password = server.Password,
                AccessToken = null, //Not avaiable in legacy settings
                RefreshToken = null, //Not avaiable in legacy settings
                SyncInterval = publishInterval is null or 60 ? null : publishInterval, // in legacy settings 60 was default
                TagRefreshInterval = null, //Not available in legacy settings
                DefaultRequestHeaders = null, //Not available in legacy settings
                Timelines = server.PublishedTimelines?.Select(t => new ClientSettingsServerTimelineDto
                {
                    SchemaName = t.TimelineType,
                    Home = t.TimelineHome == ClientSettingsServerTimelineDto.DefaultHome ? null : t.TimelineHome
                }).ToArray(),
                PublishScreenshots = server.PublishScreenshots
            };
        }
    }
}
