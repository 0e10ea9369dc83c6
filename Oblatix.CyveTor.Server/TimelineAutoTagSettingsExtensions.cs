/*
 * Exposes a timeline's auto-tag settings and private auto-tag settings as extension methods that
 * return the properties as they are, null included.
 */
using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server;

public static class TimelineAutoTagSettingsExtensions
{
    public static AutoTagSettings? GetAutoTagSettings(this Timeline timeline) => timeline.AutoTagSettings;

    public static AutoTagPrivateSettings? GetAutoTagPrivateSettings(this Timeline timeline) => timeline.AutoTagPrivateSettings;
}
