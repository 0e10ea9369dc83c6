/*
 * Holds one publishing server's settings; every property here is nullable, so a maintainer must
 * expect any of them to be missing when read.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto;

/// <summary>
/// A server the legacy desktop client published to.
/// </summary>
public class CyveTorSettingsServer
{
    public string? Url { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public PublishedTimeline[]? PublishedTimelines { get; set; }
    public bool? PublishScreenshots { get; set; }

    /// <summary>
    /// Names one timeline that was published to this server.
    /// </summary>
    public class PublishedTimeline
    {
        public string? TimelineType { get; set; }
        public string? TimelineHome { get; set; }
    }
}
