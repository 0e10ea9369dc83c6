using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared;

/// <summary>
/// A user's own expected work time and required presence, else the general ones.
/// </summary>
public static class CustomWorkTimeSettingsHelper
{
    public static int? GetExpectedDurationForUser(int userId, Dictionary<int, int> expectedDurationByUser)
        => expectedDurationByUser.TryGetValue(userId, out var duration) ? duration : null;

    public static RequiredPresence GetRequiredPresenceForUser(int userId, RequiredPresence? requiredPresence, Dictionary<int, RequiredPresence> requiredPresenceByUser)
        => requiredPresenceByUser.GetValueOrDefault(userId) ?? requiredPresence ?? new RequiredPresence(null, null);
}
