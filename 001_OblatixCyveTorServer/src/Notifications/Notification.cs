namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// A message shown to one user.
/// </summary>
public sealed record Notification(string NotificationId, int UserId);
