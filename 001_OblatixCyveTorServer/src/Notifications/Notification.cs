namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// A message shown to one user: the translation key of its text and the values put into it.
/// </summary>
public sealed record Notification(string NotificationId, int UserId, string MessageLocalizationKey,
    IReadOnlyDictionary<string, string> KeyValues);
