namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// A message shown to one user, or, without a user, a system message for the administrators: the
/// translation key of its text, the values put into it and the page it links to.
/// </summary>
public sealed record Notification(int NotificationId, int? UserId, string? NotificationKey, NotificationType Type,
    string? UrlPath, string MessageLocalizationKey, IReadOnlyDictionary<string, string>? KeyValues, bool IsRead = false);
