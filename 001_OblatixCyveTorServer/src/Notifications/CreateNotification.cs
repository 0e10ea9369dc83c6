namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// A notification to be created; the service gives it its id.
/// </summary>
public sealed record CreateNotification(int? UserId, string? NotificationKey, NotificationType Type, string? UrlPath,
    string MessageLocalizationKey, IReadOnlyDictionary<string, string>? KeyValues)
{
    /// <summary>
    /// A system message: no user of its own, the administrators see it.
    /// </summary>
    public static CreateNotification System(string notificationKey, NotificationType type, string urlPath,
        string messageLocalizationKey, IReadOnlyDictionary<string, string>? keyValues = null)
        => new(null, notificationKey, type, urlPath, messageLocalizationKey, keyValues);
}
