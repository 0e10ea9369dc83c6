/*
 * Builds a cache key string from a timeline key, the two range ends serialized with
 * DateTimeSecondsJson, and a refresh id.
 */
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Time.Json;

namespace Oblatix.CyveTor.Server.Reporting.Activities;

public static class ActivityReaderCacheKey
{
    public static string Format(string timelineKey, DateTimeSeconds from, DateTimeSeconds to, string refreshId)
    {
        return $"{timelineKey},{Format(from)}_{Format(to)}_{refreshId}";
    }

    static string Format(DateTimeSeconds time)
    {
        return DateTimeSecondsJson.Serialize(time);
    }
}
