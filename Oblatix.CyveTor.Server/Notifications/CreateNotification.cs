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

    /// <summary>
    /// The user's notice of a background task (<see cref="LongRunningTaskRunner"/>): a later task with
    /// the same cancel key cancels it, and a failure is told with the error text.
    /// </summary>
    public static CreateNotification UserInProgress(int userId, string notificationKey, string? urlPath, string? cancelKey,
        string messageLocalizationKey, string errorLocalizationKey)
        => new(userId, notificationKey, NotificationType.Info, urlPath, messageLocalizationKey, null)
        {
            CancelKey = cancelKey,
            ErrorLocalizationKey = errorLocalizationKey
        };

    public string? CancelKey { get; init; }

    public string? ErrorLocalizationKey { get; init; }
}
